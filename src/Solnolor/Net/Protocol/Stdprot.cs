/*
 * Builds outgoing command frames and parses and checks incoming response frames. DataUnitSend
 * draws five random bytes per command. One of them masks the command byte and the first 24 payload
 * bytes. It packs the frame into 45 bytes. DataUnitReceive unpacks a reply and checks its XOR
 * checksum. The sender then checks the reply's channel, random value and chip status. The chip
 * status is turned into a recorded error code.
 */
using System;
using System.Security.Cryptography;

namespace Solnolor.Net.Protocol
{
    /// <summary>
    /// A new random channel and random value are drawn on each CreateCommand call, so
    /// ValidateResponse only matches replies to the latest command built by this instance.
    /// </summary>
    internal class DataUnitSend
    {
        private Byte channel;
        private Byte cmd;
        private Byte param;
        private UInt16 reserve;
        private byte[] data = new byte[Definition.KeyDefinition.HID_REPORT_FRAME];

        private UInt16 rnd;
        private Byte BCC;

        internal Byte[] CreateCommand(Definition.enmAppCommand command, enmChannelType CHN, Byte param, byte[] cmdData)
        {
            int l;
            // Bytes 0-1 become reserve, bytes 2-3 become rnd, and byte 4 becomes the channel byte
            // used as the XOR mask.
            byte[] rndBytes = new byte[5];
            using (RandomNumberGenerator Rnd = RandomNumberGenerator.Create())
            {
                Rnd.GetBytes(rndBytes);
            }

            this.cmd = Convert.ToByte(command);
            this.param = param;
            this.reserve = BitConverter.ToUInt16(rndBytes, 0);

            this.rnd = BitConverter.ToUInt16(rndBytes, 2);
            this.channel = rndBytes[4];
            // The command is masked with the channel byte; for example command 0x10 with channel
            // 0x05 is sent as 0x15.
            this.cmd = (Byte)(this.cmd ^ this.channel);

            if (cmdData != null)
            {
                // Masks the first 24 payload bytes in place, so the caller's array is altered and
                // must hold at least 24 bytes.
                for (l = 0; l < (Definition.KeyDefinition.HID_REPORT_FRAME - 16); l++)
                {
                    cmdData[l] = (Byte)(cmdData[l] ^ this.channel);
                }
            }
            if (cmdData != null)
            {
                // cmdData may hold at most 40 bytes, or Array.Copy throws; with null input the 40
                // payload bytes stay zero.
                Array.Copy(cmdData, this.data, cmdData.Length);
            }
            return this.ToBytes();
        }

        /// <summary>
        /// Checks run in order: channel mismatch returns 1, random mismatch returns 4, and a
        /// nonzero chip status returns 5 after recording the mapped error. The reply must echo both
        /// random bytes drawn for the command.
        /// </summary>
        internal long ValidateResponse(DataUnitReceive resUnit)
        {
            if (resUnit.ChannelType != this.ChannelType)
            {
                ErrorHandler.ErrorCodeHandler.ErrorHandler_AddError(ErrorHandler.ErrorCode.E_Protocol_Exchange_InvalidCHN);
                return 1;
            }
            if (this.Random != resUnit.Random)
            {
                ErrorHandler.ErrorCodeHandler.ErrorHandler_AddError(ErrorHandler.ErrorCode.E_Protocol_Exchange_RndErr);
                return 4;
            }
            if (resUnit.CmdError != Definition.KeyDefinition.KEY_OPERATION_OK)
            {
                RecordKeyError(resUnit.CmdError);
                return 5;
            }
            ErrorHandler.ErrorCodeHandler.ErrorHandler_AddError(ErrorHandler.ErrorCode.E_Successfully);
            return 0;
        }

        /// <summary>
        /// Any status not in the switch is recorded as an unknown chip error.
        /// </summary>
        private void RecordKeyError(byte err)
        {
            ErrorHandler.ChipErrorCode error = (ErrorHandler.ChipErrorCode)err;
            switch (error)
            {
                case ErrorHandler.ChipErrorCode.ERRORINFORNG:
                    ErrorHandler.ErrorCodeHandler.ErrorHandler_AddError(ErrorHandler.ErrorCode.E_Chip_Invalid_Spin);
                    break;

                case ErrorHandler.ChipErrorCode.ERRORINFOUPW:
                    ErrorHandler.ErrorCodeHandler.ErrorHandler_AddError(ErrorHandler.ErrorCode.E_Chip_Invalid_UPin);
                    break;

                case ErrorHandler.ChipErrorCode.ERRORCMDPROC:
                    ErrorHandler.ErrorCodeHandler.ErrorHandler_AddError(ErrorHandler.ErrorCode.E_Chip_Invalid_Command);
                    break;

                case ErrorHandler.ChipErrorCode.ERRORINFORIGHT:
                    ErrorHandler.ErrorCodeHandler.ErrorHandler_AddError(ErrorHandler.ErrorCode.E_Chip_Low_AccessRight);
                    break;

                case ErrorHandler.ChipErrorCode.ERRORINFOTIME:
                    ErrorHandler.ErrorCodeHandler.ErrorHandler_AddError(ErrorHandler.ErrorCode.E_Chip_Invalid_Time);
                    break;

                case ErrorHandler.ChipErrorCode.ERRORINFOTIMEOUT:
                    ErrorHandler.ErrorCodeHandler.ErrorHandler_AddError(ErrorHandler.ErrorCode.E_Chip_Time_Expired);
                    break;

                case ErrorHandler.ChipErrorCode.ERRORINFOKEYDEAD:
                    ErrorHandler.ErrorCodeHandler.ErrorHandler_AddError(ErrorHandler.ErrorCode.E_Chip_KeyIsDead);
                    break;

                case ErrorHandler.ChipErrorCode.ERRORINFOBCC:
                    ErrorHandler.ErrorCodeHandler.ErrorHandler_AddError(ErrorHandler.ErrorCode.E_Chip_BCC);
                    break;

                default:
                    ErrorHandler.ErrorCodeHandler.ErrorHandler_AddError(ErrorHandler.ErrorCode.E_Chip_UnknownErr);
                    break;
            }
        }

        /// <summary>
        /// Layout is cmd at 0, channel at 1, payload at 2-41, rnd at 42-43 in BitConverter's
        /// machine byte order, and BCC at 44. The array is trimmed to 45 bytes. Neither param nor
        /// reserve is written.
        /// </summary>
        private Byte[] ToBytes()
        {
            Byte[] databuff = new Byte[256];
            int offset = 0;
            databuff[offset++] = cmd;
            databuff[offset++] = channel;
            Array.Copy(data, 0, databuff, offset, data.Length);
            offset += data.Length;
            byte[] check = BitConverter.GetBytes(rnd);
            Array.Copy(check, 0, databuff, offset, check.Length);
            offset += 2;
            databuff[offset] = BCC;
            Array.Resize(ref databuff, offset + 1);
            return databuff;
        }

        /// <summary>
        /// Casts the random mask byte, so a reply only passes the channel check if it echoes that
        /// byte.
        /// </summary>
        internal enmChannelType ChannelType
        {
            get { return (enmChannelType)channel; }
        }

        internal Byte Command
        {
            get { return cmd; }
        }

        internal Byte Param
        {
            get { return param; }
        }

        internal UInt16 Random
        {
            get { return rnd; }

        }

        internal UInt16 Reserve
        {
            get { return reserve; }
        }
    }

    internal class DataUnitReceive
    {
        private Byte channel;
        private Byte chnerror;
        private Byte cmdError;
        private byte[] data = new byte[Definition.KeyDefinition.HID_REPORT_FRAME];
        private UInt16 rnd;
        private Byte BCC;

        /// <summary>
        /// Expected layout is channel at 0, channel error at 1, chip status at 2, data at 3-42, rnd
        /// at 43-44 and BCC at 45. A buffer shorter than 46 bytes throws.
        /// </summary>
        private long FromBytes(byte[] dataBuff)
        {
            int offset = 0;
            channel = dataBuff[offset++];
            chnerror = dataBuff[offset++];
            cmdError = dataBuff[offset++];
            Array.Copy(dataBuff, offset, data, 0, data.Length);
            offset += data.Length;
            rnd = BitConverter.ToUInt16(dataBuff, offset);
            offset += 2;
            BCC = dataBuff[offset];
            ErrorHandler.ErrorCodeHandler.ErrorHandler_AddError(ErrorHandler.ErrorCode.E_Successfully);
            return 0;
        }

        internal long ParseResponse(enmChannelType CHN, byte[] databuff)
        {
            long retvalue = FromBytes(databuff);
            if (retvalue != 0)
            {
                return 1;
            }
            // The checksum covers raw bytes 0-22, which are the three header bytes and the first
            // 20 data bytes. BCC at byte 45 is outside that range.
            if (BCC != Communication.CommunicationLayer.SolnoLor_STD_Crc_Check(databuff))
            {
                ErrorHandler.ErrorCodeHandler.ErrorHandler_AddError(ErrorHandler.ErrorCode.E_Protocol_Exchange_BCCError);
                return 2;
            }
            ErrorHandler.ErrorCodeHandler.ErrorHandler_AddError(ErrorHandler.ErrorCode.E_Successfully);
            return 0;
        }

        internal enmChannelType ChannelType
        {
            get { return (enmChannelType)channel; }
        }

        internal byte CmdError
        {
            get { return cmdError; }
        }

        internal UInt16 Random
        {
            get { return rnd; }
        }

        internal byte[] ResponseData
        {
            get { return data; }
        }
    }

    internal class Protocol
    {

    }

    internal enum enmChannelType : byte
    {
        Diagnosis = 0
    }
}
