using System;

namespace Solnolor.Net.Communication
{
    internal partial class CommunicationLayer
    {
        /// <summary>
        /// The length of a response: channel, channel error, command error, data, random (2 bytes) and BCC.
        /// </summary>
        const int RESPONSE_LENGTH = Definition.KeyDefinition.HID_REPORT_FRAME + 6;

        /// <summary>
        /// Sends one command to the device and receives its response.
        /// The request data must hold at least 24 bytes, at most HID_REPORT_FRAME; it is masked in place.
        /// The response data is copied into outData, as much as it holds.
        /// </summary>
        /// <returns>0 -- ok; nonzero -- fail, the error is recorded by the ErrorHandler</returns>
        internal long Protocol_Exchange(long devHandle, Protocol.enmChannelType CHN, Definition.enmAppCommand Command, byte param, byte[] inData, byte[] outData)
        {
            if (Lock.MutexLock.Lock() != 0)
            {
                return 1;
            }
            try
            {
                Protocol.DataUnitSend sendUnit = new Protocol.DataUnitSend();
                byte[] frame = sendUnit.CreateCommand(Command, CHN, param, inData);
                frame[frame.Length - 1] = SolnoLor_STD_Crc_Check(frame);

                byte[] response = new byte[RESPONSE_LENGTH];
                if (KeyManager.HID_SendCommand(devHandle, frame, ref response, 0) != 0)
                {
                    return 2;
                }

                Protocol.DataUnitReceive receiveUnit = new Protocol.DataUnitReceive();
                if (receiveUnit.ParseResponse(CHN, response) != 0)
                {
                    return 3;
                }
                long retvalue = sendUnit.ValidateResponse(receiveUnit);
                if (retvalue != 0)
                {
                    return retvalue;
                }
                if (outData != null)
                {
                    Array.Copy(receiveUnit.ResponseData, outData, Math.Min(outData.Length, receiveUnit.ResponseData.Length));
                }
                return 0;
            }
            finally
            {
                Lock.MutexLock.UnLock();
            }
        }
    }
}
