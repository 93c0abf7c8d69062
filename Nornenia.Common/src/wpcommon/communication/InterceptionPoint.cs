/*
 * Two-valued direction marker: upstream (0) or downstream (1).
 */
namespace wpcommon.communication
{
	public enum InterceptionPoint
	{
		Upstream = 0,
		Downstream = 1
	}
}
