using System;

namespace Solnolor.Net.Definition
{
    internal class KeyDefinition
    {
        /// <summary>
        /// The frame length of the communication protocol between the host and lock. 
        /// It is 40 bytes.
        /// </summary>
        internal const int HID_REPORT_FRAME = 40;

        /// <summary>
        /// The global name of the mutex lock.
        /// It is "Global\\{7A7EE245-9252-4aa0-8EE9-CB995FE5D77C}"
        /// </summary>
        internal const string KEY_LOCK_NAME = "Global\\{7A7EE245-9252-4aa0-8EE9-CB995FE5D77C}";

        /// <summary>
        /// The static vender ID of the key. 
        /// It is 1027.
        /// </summary>
        internal const int KEY_VENDER_ID = 1027;

        /// <summary>
        /// The static product ID of the key.
        /// It is 50560 
        /// </summary>
        internal const int KEY_Product_ID = 50560; 

        /// <summary>
        /// The General-Pin length, it is 8 bytes.
        /// It represents the length of the Spin and the UPin both.
        /// </summary>
        internal const int KEY_UPIN_LENGTH = 8;

        /// <summary>
        /// The maximum memory size. 8 bytes
        /// </summary>
        internal const int MAX_MEM_SIZE    = 8;

        /// <summary>
        /// The operation has been done successfully
        /// </summary>
        internal const Byte KEY_OPERATION_OK = 0;
        
        /// <summary>
        /// The maximum storage size. 16 bytes.
        /// </summary>
        internal const int MAX_STORAGE_SIZE = 16;


        /// <summary>
        /// The maximum quantity of keys can be connected.
        /// </summary>
        internal const int MAX_KEY_NUM = 32;


        internal const int data_cmd = 25;

        internal const int LastBlock = 16;

        internal const int SolnoLorIDAddr = 480;

        public static Byte FLAG_LOCK = 0X00;
    }
}
