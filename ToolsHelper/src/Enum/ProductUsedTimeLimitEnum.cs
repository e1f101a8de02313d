namespace ToolsHelper.Enum
{
    /// <summary>
    /// The licence term, as the licence module reports it in KeyState.duration.
    /// </summary>
    public enum ProductUsedTimeLimitEnum
    {
        Permanent,
        OneYear,
        TwoYears
    }
}
