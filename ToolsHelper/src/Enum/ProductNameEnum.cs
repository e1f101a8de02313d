namespace ToolsHelper.Enum
{
    /// <summary>
    /// The product a licence is for; the names match AppNameEnum, as callers compare them by name.
    /// </summary>
    public enum ProductNameEnum
    {
        PodTrans,
        PhoneTrans,
        AnyTrans,
        AnyTrans_GOTD,
        PhoneBrowse,
        PhotoTrans
    }
}
