/*
 * Mirrors a native property specification as a sequential, Unicode-marshalled class: a kind tag
 * plus a union.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Codeproject.IndexingService.COMTypeDef
{
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	class PROPSPEC
	{
        public ulKind propType;
		public PROPSPECunion union;
	}
}
