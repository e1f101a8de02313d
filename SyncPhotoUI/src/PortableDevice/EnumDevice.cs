namespace SyncPhotoUI.PortableDevice
{
    /// <summary>
    /// Result of looking up the WIA devices.
    /// </summary>
    public enum EnumDevice
    {
        Success,
        NoDevices,
        RegSvrError
    }
}
