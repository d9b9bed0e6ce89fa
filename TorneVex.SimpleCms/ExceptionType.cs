namespace TorneVex.SimpleCms
{
	/// <summary>
	/// What went wrong in the CMS configuration; CmsErrorMessage gives the message for each.
	/// </summary>
	public enum ExceptionType
	{
		Base,
		ConnectionStringName,
		ConfigMasterPage,
		AdminPage,
		EditPage,
		ConnectionString,
		MasterPage,
		Other
	}
}
