namespace update
{
    /// <summary>
    /// The operation that update.exe runs; parsed from "-o NAME" or from the old two-letter codes.
    /// </summary>
    public enum UpdateOperType
    {
        Unknown,
        Pack,
        PackAll,
        Install,
        UpgradeUpdate,
        RevertUpdate,
        Unpack,
        Upgrade,
        UnpackList,
        LoadWebList,
        Revert,
        Final,
        Revert1
    }
}
