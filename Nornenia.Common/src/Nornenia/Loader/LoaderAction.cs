namespace Nornenia.Loader
{
	/// <summary>
	/// Used by console and service to let them know what the user want to do.
	/// </summary>
	public enum LoaderAction
	{
		/// <summary>
		/// Negative so that zero remains a real action, Export.
		/// </summary>
		NotSet = -1,
		Export = 0,
		Import = 1,
		CreateTenant = 2,
		DeleteTenant = 3,
		CreateGSR = 4,
		DeleteGSR = 5,
		CreateADSyncJob = 6
	}
}
