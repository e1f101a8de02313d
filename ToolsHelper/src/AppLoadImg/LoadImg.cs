namespace ToolsHelper.AppLoadImg
{
    /// <summary>
    /// Which product image StartImg.GetLoadImg gives: the start screen, the page icon or the window icon.
    /// </summary>
    public enum LoadImg
    {
        StartImg,
        IconImg,
        WinIcon
    }
}
