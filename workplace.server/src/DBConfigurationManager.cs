namespace workplace.server
{
	/// <summary>
	/// Summary description for DBConfigurationManager.
	/// </summary>
	public class DBConfigurationManager
	{
    }
}
