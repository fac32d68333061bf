namespace update
{
    /// <summary>
    /// Registry view flags OR-ed into the access mask of RegOpenKeyEx.
    /// </summary>
    public enum RegWow64Options
    {
        KEY_WOW64_64KEY = 0x100,
        KEY_WOW64_32KEY = 0x200
    }

    public static class Constants
    {
        public const int KEY_READ = 0x20019;
        public const int KEY_WRITE = 0x20006;
    }
}
