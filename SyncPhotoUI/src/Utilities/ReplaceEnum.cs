namespace SyncPhotoUI.Utilities
{
    /// <summary>
    /// Affiliate fields that replace the default texts (T) and URLs (U).
    /// </summary>
    public enum ReplaceEnum
    {
        Buy,
        GuideT,
        GuideU,
        ContactT,
        ContactU,
        HomePageT,
        HomePageU,
        SupportT,
        SupportU,
        ProductPageU
    }
}
