/*
 * Maps each ExceptionType value to its message through a read-only indexer; Base, and any value
 * not named in the switch, gets the default text.
 */
namespace TorneVex.SimpleCms
{
	/// <summary>
	/// The message shown to the site owner for each kind of configuration error.
	/// </summary>
	class CmsErrorMessage
	{
		public string this[ExceptionType exceptionType]
		{
			get
			{
				switch (exceptionType)
				{
					case ExceptionType.ConnectionStringName:
						return "The connectionStringName attribute is missing from the SimpleCms configuration section.";
					case ExceptionType.ConfigMasterPage:
						return "The masterPage attribute is missing from the SimpleCms configuration section.";
					case ExceptionType.AdminPage:
						return "The adminPage attribute is missing from the SimpleCms configuration section.";
					case ExceptionType.EditPage:
						return "The editPage attribute is missing from the SimpleCms configuration section.";
					case ExceptionType.ConnectionString:
						return "No connection string in the connectionStrings section has the name given by connectionStringName.";
					case ExceptionType.MasterPage:
						return "The master page file for this page does not exist.";
					case ExceptionType.Other:
						return "The master page for this page could not be applied.";
					// Base reaches this branch because it has no case of its own.
					default:
						return "The Simple CMS configuration is not valid.";
				}
			}
		}
	}
}
