using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace Solnolor.Net.HID
{
    /// <summary>
    /// The wrapper class of HIDDevice.
    /// 
    /// This class provides the following functionalities:
    ///     ----Enumerate all of the connected HIDDevice by specifying Product ID and Vender ID.
    ///         Compare the enumerated devices with the specified device. 
    ///     ----Close the HIDDevice instance by specifying the device handle
    ///     ----Set the AccessLevel of HIDDeivce by specifying the handle of the HIDDevcie
    ///     ----Validate whether the specified access level match the current access level of the device.
    ///     ----Send 40 byte data for only one time. 
    ///         That is to say, the HIDDevice instance will set the packet as a feature report to the connected device firstly,
    ///         secondly, it will get the feature report sent by the device. 
    /// 
    /// </summary>
    internal class HIDDeviceManager
    {
        List<HIDDevice> hidDevices = new List<HIDDevice>();

        internal long HID_EnumTheHIDDevs(UInt32 VendorID, UInt32 ProductID, out long[] devHandles)
        {
            devHandles = new long[Definition.KeyDefinition.MAX_KEY_NUM];//must initialize it, or maybe it will cause the exception
            string devPath = "";
            string DevicedPath = string.Format("vid_{0:x4}&pid_{1:x4}", VendorID, ProductID);
            Guid gHid = Win32Usb.HIDGuid;
            IntPtr hInfoSet = Win32Usb.SetupDiGetClassDevs(ref gHid, null, IntPtr.Zero, Win32Usb.DIGCF_PRESENT | Win32Usb.DIGCF_DEVICEINTERFACE);
            try
            {
                hidDevices.Clear();
                Win32Usb.DeviceInterfaceData oInterface=new Win32Usb.DeviceInterfaceData();
                oInterface.Size = Marshal.SizeOf(oInterface);
                int MemberIndex = 0;
                long idx = Environment.TickCount;
                while (Win32Usb.SetupDiEnumDeviceInterfaces(hInfoSet, 0, ref gHid, (uint)MemberIndex, ref oInterface))
                {
                    devPath = GetDevicePath(hInfoSet, ref oInterface);
                    if (devPath != null && devPath.IndexOf(DevicedPath) >= 0)
                    {
                        HIDDevice dev = new HIDDevice(devPath, idx++);
                        hidDevices.Add(dev);
                    }
                    MemberIndex++;//存储到下一个设备号，以便查找下一个
                }
            }
            catch (Exception e)
            {
                throw new ApplicationException("Fail to enum HID devices, WIN32 error code = " + Marshal.GetLastWin32Error(), e);
            }
            finally
            {
                Win32Usb.SetupDiDestroyDeviceInfoList(hInfoSet);
            }

            if (hidDevices.Count > 0)
            {
                devHandles = new long[hidDevices.Count];
                int iObj = 0;
                foreach (HIDDevice obj in hidDevices)
                {
                    devHandles[iObj++] = obj.DeviceHandle;
                }
            }
            return hidDevices.Count;
        }

        internal void ReleaseOneDevice(long devHandle)
        {
            HIDDevice dev = GetDeviceByHandle(devHandle);
            if (dev == null)
            {
                ErrorHandler.ErrorCodeHandler.ErrorHandler_AddError(ErrorHandler.ErrorCode.E_Protocol_HandleNotFound);
                return;
            }
            dev.CloseHidDriver();
            hidDevices.Remove(dev);
            ErrorHandler.ErrorCodeHandler.ErrorHandler_AddError(ErrorHandler.ErrorCode.E_Successfully);
            return;
        }

        internal long HID_ReleaseAllDevs()
        {
            foreach (HIDDevice obj in hidDevices)
            {
                obj.CloseHidDriver();
            }

            hidDevices.Clear();
            return 0;
        }

        internal long HID_SendCommand(long devHandle, byte[] pCmd, ref byte[] pRespond, int nTimeOut)
        {
            HIDDevice dev = GetDeviceByHandle(devHandle);
            if (dev == null)
            {
                ErrorHandler.ErrorCodeHandler.ErrorHandler_AddError(ErrorHandler.ErrorCode.E_Protocol_HandleNotFound);
                return 1;// not the found dev
            }

            //put the command into device
            if (0 != dev.SetFeature(pCmd))
            {
                ErrorHandler.ErrorCodeHandler.ErrorHandler_AddError(ErrorHandler.ErrorCode.E_HID_SendCommand_SetFeature);
                return 1;
            }
            //sleep at the fixed time for the device to process the command
            if (nTimeOut > 0)
            {
                System.Threading.Thread.Sleep(nTimeOut);
            }

            //get the result from this device 
            if (0 != dev.GetFeature(ref pRespond))
            {
                ErrorHandler.ErrorCodeHandler.ErrorHandler_AddError(ErrorHandler.ErrorCode.E_HID_SendCommand_GetFeature);
                return 2;
            }

            ErrorHandler.ErrorCodeHandler.ErrorHandler_AddError(ErrorHandler.ErrorCode.E_Successfully);
            return 0;
        }


        internal long SetDeviceAccessLevel(long devHandle, Definition.enmAccessLevel level)
        {
            HIDDevice dev = GetDeviceByHandle(devHandle);
            if (dev == null)
            {
                ErrorHandler.ErrorCodeHandler.ErrorHandler_AddError(ErrorHandler.ErrorCode.E_Protocol_HandleNotFound);
                return 1;
            }
            dev.AccessLevel = level;

            ErrorHandler.ErrorCodeHandler.ErrorHandler_AddError(ErrorHandler.ErrorCode.E_Successfully);
            return 0;
        }

        internal long ValidateAccessLevel(long devHandle, Definition.enmAccessLevel level)
        {
            HIDDevice dev =GetDeviceByHandle(devHandle);
            if (dev == null)
            {
                ErrorHandler.ErrorCodeHandler.ErrorHandler_AddError(ErrorHandler.ErrorCode.E_Protocol_HandleNotFound);
                return 1;
            }
            if (level < dev.AccessLevel)
            {
                ErrorHandler.ErrorCodeHandler.ErrorHandler_AddError(ErrorHandler.ErrorCode.E_Chip_Low_AccessRight);
                return 2;
            }
            ErrorHandler.ErrorCodeHandler.ErrorHandler_AddError(ErrorHandler.ErrorCode.E_Successfully);
            return 0;
        }

        internal long GetDeviceHandle(int devIndex)
        {
            if (devIndex < hidDevices.Count)
            {
                return hidDevices[devIndex].DeviceHandle;
            }
            return 0;
        }

        internal int DeviceNumber
        {
            get { return hidDevices.Count; }
        }

        #region Help clause(internal)

        private string GetDevicePath(IntPtr hInfoSet, ref Win32Usb.DeviceInterfaceData oInterface)
        {
            uint iSize = 0; // Size, in bytes, of the SP_DEVICE_INTERFACE_DETAIL_DATA structure.
            //目的是要取得SP_DEVICE_INTERFACE_DETAIL_DATA的大小
            //使用方法是迭代调用SetupDiGetDeviceInterfaceDetail
            if (!Win32Usb.SetupDiGetDeviceInterfaceDetail(hInfoSet, ref oInterface, IntPtr.Zero, 0, ref iSize, IntPtr.Zero))
            {
                Win32Usb.DeviceInterfaceDetailData oDetail = new Win32Usb.DeviceInterfaceDetailData();

                if (IntPtr.Size == 8)
                {
                    // for 64 bit operating systems
                    oDetail.Size = 8;
                }
                else
                {
                    // for 32 bit systems
                    oDetail.Size = 5;
                }
                //如果成功调用SetupDiGetDeviceInterfaceDetail函数，它将返回一个结构数组，这个结构数组中包含有关可供使用的设备接口信息
                if (Win32Usb.SetupDiGetDeviceInterfaceDetail(hInfoSet, ref oInterface, ref oDetail, iSize, ref iSize, IntPtr.Zero))
                {
                    return oDetail.DevicePath;
                }
            }
            return null;
        }

        private HIDDevice GetDeviceByHandle(long handle)
        {
            foreach(HIDDevice dev in hidDevices)
            {
                if (dev.DeviceHandle == handle)
                {
                    return dev;
                }
            }
            return null;
        }

        #endregion

    }
}
