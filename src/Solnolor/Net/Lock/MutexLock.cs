using System;
using System.Threading;

namespace Solnolor.Net.Lock
{
    /// <summary>
    /// the Mutex_lock is used to prevent to call communication functions of the SolnoLor API for concurrent calls.
    /// Because in the computer, the communication, such as the serial communication, USB communication needed to be
    /// implemented exclusively. Thus, if there is no the exclusive mechanism for the calling, the unpredictable results 
    /// may be caused.  
    /// </summary>
    static class MutexLock
    {
        #region global variables

        /// <summary>
        ///  the global name of the MUTEX lock
        /// </summary>
        static Mutex mutex = new Mutex(false, Definition.KeyDefinition.KEY_LOCK_NAME);

        /// <summary>
        /// the timeout value of the lock
        /// </summary>
        const int KEY_LOCK_TIMEOUT = 2000;

        #endregion

        /// <summary>
        /// To call the communication functions of the SolnoLor API should obtain the mutex lock firstly
        /// </summary>
        /// <returns>
        /// 0 -- ok
        /// nonzero -- fail          
        /// </returns>        
        internal static long Lock()
        {
            try
            {
                if (!mutex.WaitOne(KEY_LOCK_TIMEOUT))
                {
                    return 1;
                }
            }
            catch(AbandonedMutexException)
            {
                return 0; // the owner ended without releasing it; the wait has acquired it all the same
            }
            catch(Exception)
            {
                return 2;
            }
            return 0;
        }

        /// <summary>
        /// After the communication with the device, the lock should be released
        /// </summary>        
        internal static long UnLock()
        {
            try
            {
                mutex.ReleaseMutex();
            }
            catch(Exception)
            {
                return 1;
            }
            return 0;
        }

    }
}
