namespace inPoint.Registry
{
    /// <summary>Registry views (same values as Microsoft.Win32.RegistryView).</summary>
    public enum RegistryView
    {
        Default = 0,
        Registry64 = 0x0100,
        Registry32 = 0x0200,
    }
}
