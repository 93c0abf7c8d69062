using System;
using System.Runtime.InteropServices;

namespace Codeproject.IndexingService.COMTypeDef
{
    /// <summary>
    /// The union inside the native PROPSPEC: a property id (PRSPEC_PROPID) or a pointer to the
    /// property name (PRSPEC_LPWSTR), both at offset 0.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    struct PROPSPECunion
    {
        [FieldOffset(0)]
        public uint propId;
        [FieldOffset(0)]
        public IntPtr name;
    }
}
