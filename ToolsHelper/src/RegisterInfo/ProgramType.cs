namespace ToolsHelper.RegisterInfo
{
    /// <summary>
    /// The edition of the program. Charge, Gifts and Giveaway name the licence groups in AppLicenseKey.
    /// </summary>
    public enum ProgramType
    {
        Normal,
        Charge,
        Gifts,
        Giveaway,
        OEM,
        Free
    }
}
