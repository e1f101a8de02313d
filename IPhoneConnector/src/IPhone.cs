using System;

namespace IPhoneConnector
{
    /// <summary>
    /// One connected device: the MobileDevice handle the services use and the serial number that identifies it.
    /// </summary>
    public class IPhone
    {
        private IntPtr _deviceHandle;
        private string _serialNumber;

        public IntPtr DeviceHandle
        {
            get { return _deviceHandle; }
        }

        public string SerialNumber
        {
            get { return _serialNumber; }
        }

        internal IPhone(IntPtr deviceHandle)
        {
            _deviceHandle = deviceHandle;
            _serialNumber = AppleMobileDeviceAPI.GetDeviceIdentifier(deviceHandle);
        }
    }
}
