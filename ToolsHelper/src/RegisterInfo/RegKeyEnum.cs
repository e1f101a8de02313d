namespace ToolsHelper.RegisterInfo
{
    /// <summary>
    /// Value names of the registration data (registry, plist and ini), the plist root key, and
    /// the per-device usage counters.
    /// </summary>
    public enum RegKeyEnum
    {
        AppName,
        VersionNumber,
        SerialNumber,
        RegDateTime,
        ImportNum,
        ExportNum,
        DeleteNum,
        ImportAppNum,
        ExportAppNum,
        SoftData,
        calriVio,
        Count_Import_Enum,
        Count_Export_Enum,
        Count_Delete_Enum
    }
}
