namespace SyncPhotoUI.PortableDevice
{
    public partial class ProtableDeviceControl
    {
        /// <summary>WIA device property ids (wiadef.h).</summary>
        private const int WIA_DIP_DEV_ID = 2;
        private const int WIA_DIP_VEND_DESC = 3;
        private const int WIA_DIP_PNP_ID = 16;

        /// <summary>
        /// The manufacturer of the WIA device, or "".
        /// </summary>
        private string GetDeviceDescription(WIA.Properties props)
        {
            object value = props.GetValue(WIA_DIP_VEND_DESC);
            return value != null ? value.ToString() : "";
        }

        /// <summary>
        /// The PnP id of the WIA device (it holds the USB serial number the device is known by),
        /// else its WIA device id; "" when it has neither.
        /// </summary>
        private string GetDeviceUniqueDeviceID(WIA.Properties props)
        {
            object value = props.GetValue(WIA_DIP_PNP_ID) ?? props.GetValue(WIA_DIP_DEV_ID);
            return value != null ? value.ToString() : "";
        }
    }
}
