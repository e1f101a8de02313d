namespace ToolsHelper.RegisterInfo
{
    /// <summary>
    /// The products; the name of each is its ini section, registry key and licence product name.
    /// </summary>
    public enum AppNameEnum
    {
        PodTrans,
        PhoneTrans,
        AnyTrans,
        AnyTrans_GOTD,
        PhoneBrowse,
        PhotoTrans
    }
}
