namespace ToolsHelper.Enum
{
    /// <summary>
    /// The kind of licence, as the licence module reports it in KeyState.license.
    /// </summary>
    public enum ProductTypeEnum
    {
        Charge,
        Gifts,
        Giveaway
    }
}
