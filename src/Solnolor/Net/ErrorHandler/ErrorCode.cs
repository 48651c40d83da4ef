using System;

namespace Solnolor.Net.ErrorHandler
{
    internal enum ErrorCode
    {
        E_Successfully = 0,
        E_Protocol_HandleNotFound,
        E_Protocol_Exchange_InvalidCHN,
        E_Protocol_Exchange_RndErr,
        E_Protocol_Exchange_BCCError,
        E_HID_SendCommand_SetFeature,
        E_HID_SendCommand_GetFeature,
        E_Chip_Invalid_Spin,
        E_Chip_Invalid_UPin,
        E_Chip_Invalid_Command,
        E_Chip_Low_AccessRight,
        E_Chip_Invalid_Time,
        E_Chip_Time_Expired,
        E_Chip_KeyIsDead,
        E_Chip_BCC,
        E_Chip_UnknownErr
    }

    /// <summary>
    /// The error codes that the key answers with in the command error byte.
    /// </summary>
    internal enum ChipErrorCode : byte
    {
        ERRORINFORNG = 0x01,
        ERRORINFOUPW = 0x02,
        ERRORCMDPROC = 0x03,
        ERRORINFORIGHT = 0x04,
        ERRORINFOTIME = 0x05,
        ERRORINFOTIMEOUT = 0x06,
        ERRORINFOKEYDEAD = 0x07,
        ERRORINFOBCC = 0x08
    }

    internal static class ErrorCodeHandler
    {
        /// <summary>
        /// The error recorded last by the SDK.
        /// </summary>
        internal static ErrorCode LastError;

        internal static void ErrorHandler_AddError(ErrorCode error)
        {
            LastError = error;
        }
    }
}
