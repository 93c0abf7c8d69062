/*
 * Interop enum values for COM property access: variant value types, storage element kinds, and
 * whether a property is specified by name or by numeric id.
 */
namespace Codeproject.IndexingService.COMTypeDef
{
    internal enum VARTYPE : short
    {
        VT_BSTR = 8,
        VT_FILETIME = 64,
        VT_LPSTR = 30,
    }

    internal enum tagSTGTY : int
    {
        STGTY_STORAGE = 1,
        STGTY_STREAM = 2,
        STGTY_LOCKBYTES = 3,
        STGTY_PROPERTY = 4,
    }

    internal enum ulKind : uint
    {
        PRSPEC_LPWSTR = 0,
        PRSPEC_PROPID = 1,
    }
}
