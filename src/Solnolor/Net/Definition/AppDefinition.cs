using System;

namespace Solnolor.Net.Definition
{
    /// <summary>
    /// The commands of the key. The frame carries no length or param, so each request puts all it needs
    /// into the request data (the first 24 bytes of it are masked by the channel byte).
    /// The answer's data starts at byte 0 of the response data.
    /// 
    /// code  command      request data                                    answer data       access level
    /// 0x11  Logon        [0..7] the pin: four 16-bit passwords,          none              Anonymous
    ///                    little-endian. A wrong pin answers ERRORINFOUPW
    ///                    and leaves the key at Anonymous.
    /// 0x12  LogOff       none                                            none              Anonymous
    /// 0x21  ReadMemory   [0..1] address (little-endian), [2] length,     [0..length-1]     User; Anonymous may read the
    ///                    at most MAX_STORAGE_SIZE                        the bytes read    hardware ID (4 bytes at SolnoLorIDAddr)
    /// 0x22  WriteMemory  [0..1] address, [2] length (at most             none              User
    ///                    MAX_STORAGE_SIZE), [3..] the bytes to write
    /// 
    /// A level the key does not grant answers ERRORINFORIGHT; an unknown command, or an address or length
    /// beyond the memory, ERRORCMDPROC; a frame whose checksum does not match, ERRORINFOBCC.
    /// </summary>
    internal enum enmAppCommand : byte
    {
        Logon = 0x11,
        LogOff = 0x12,
        ReadMemory = 0x21,
        WriteMemory = 0x22
    }

    /// <summary>
    /// The access level of a device. A lower value is the higher right.
    /// </summary>
    internal enum enmAccessLevel
    {
        User = 1,
        Anonymous = 2
    }
}
