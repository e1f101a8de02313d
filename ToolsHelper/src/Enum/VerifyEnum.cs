namespace ToolsHelper.Enum
{
    /// <summary>
    /// How a licence is checked: on this machine alone, or through the online service.
    /// </summary>
    public enum VerifyEnum
    {
        LocalVerify,
        OnLineVerify
    }
}
