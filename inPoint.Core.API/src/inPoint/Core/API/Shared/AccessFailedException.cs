namespace inPoint.Core.API.Shared
{
	/// <summary>
	/// Signals that an object adapter operation was refused for access reasons.
	/// </summary>
	public partial class AccessFailedException : ObjectAdapterException
	{
	}
}
