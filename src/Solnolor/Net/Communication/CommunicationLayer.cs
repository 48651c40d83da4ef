/*
 * Computes the frame checksum, routes secure exchanges through the diagnosis channel, and forwards
 * access-level requests by device handle to the shared HID device manager.
 */
using System;

namespace Solnolor.Net.Communication
{
    internal partial class CommunicationLayer
    {
        /// <summary>
        /// Device handles passed to the access-level methods are looked up only among the devices
        /// this manager has enumerated.
        /// </summary>
        internal HID.HIDDeviceManager KeyManager = new HID.HIDDeviceManager();

        #region Help of Data processing
        /**
         * The checksum of the certain buffer.
         * The checksum = 	ByteXORing(0,23)
         */ 
        internal static Byte SolnoLor_STD_Crc_Check(byte[] frc)
        {
            int l;
            Byte crc = 0;

            // The two loops together XOR bytes 0 through 22, so frc needs at least 23 bytes; for
            // example 0x01, 0x03 and zeros elsewhere give 0x02.
            for (l = 0; l < 5; l++)
            {
                crc = (byte)(crc ^ frc[l]);
            }
            for (l = 0; l < 18; l++)
            {
                crc = (byte)(crc ^ frc[l + 5]);
            }
            return crc;
        }

        internal long Protocol_SecExchange(long devHandle, Definition.enmAppCommand Command, byte param, byte[] inData, byte[] outData)
        {
            return Protocol_Exchange(devHandle, Protocol.enmChannelType.Diagnosis, Command, param, inData, outData);
        }

        internal long SetDevAccessLevel(long devHandle, Definition.enmAccessLevel level)
        {
            return KeyManager.SetDeviceAccessLevel(devHandle, level);
        }

        internal long CheckAccessLevel(long devHandle, Definition.enmAccessLevel level)
        {
            return KeyManager.ValidateAccessLevel(devHandle, level);
        }
        #endregion

    }
}
