/*
 * Loader exit codes, each a separate bit, so several can be combined into one int; for example
 * DatabaseError | DBVersionConflict gives 0x20 | 0x400 = 0x420.
 */
using System;

namespace Nornenia.API.Loader
{
	[Flags]
    [Serializable()]
	public enum ExitCodes : int
	{
		/// <summary>
		/// Success is zero, so it means no bit is set, and HasFlag(Success) is true for any value.
		/// </summary>
		Success								= 0x0000000,
		Failed								= 0x0000001,
		InvalidArguments					= 0x0000002,
		InvalidConfigPath					= 0x0000004,
		InvalidConfigFile					= 0x0000008,
		DependencyError						= 0x0000010,
		DatabaseError						= 0x0000020,
		InvalidLoaderLogPath				= 0x0000040,
		LoaderLogUnauthorizedAccess			= 0x0000080,
		LoaderConfigUnauthorizedAccess		= 0x0000100,
		PcoFileNotFound						= 0x0000200,
		DBVersionConflict					= 0x0000400,
		ReloadFailed						= 0x0000800,
		NorneniaWcfConnectionFailed				= 0x0001000,
		IncorrectPCOVersion					= 0x0002000,
		ImpersonateUserNotFound				= 0x0004000,
		TenantNotFound						= 0x0008000,
		TenantAlreadyExists					= 0x0010000,
		ArchiveNotFound						= 0x0020000,
		ArchiveAlreadyExists				= 0x0040000,
		ArchiveUnitAlreadyExists			= 0x0080000,
		UnknownError						= 0x0100000
	}
}
