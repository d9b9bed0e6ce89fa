using System.Data;

namespace TorneVex.SimpleCms
{
	/// <summary>
	/// Static access to the CMS table on the configured connection string. The work and the SQL are
	/// those of FenreTia.SimpleCms.DataHelper.
	/// </summary>
	class DataHelper
	{
		private static FenreTia.SimpleCms.DataHelper Store
		{
			get { return new FenreTia.SimpleCms.DataHelper(CmsSettings.StaticConnectionString); }
		}

		public static DataRow SelectPage(string url)
		{
			return Store.SelectPage(url);
		}

		public static DataRow SelectPage(int id)
		{
			return Store.SelectPage(id);
		}

		public static DataTable SelectAllPages()
		{
			return Store.SelectAllPages();
		}

		public static void InsertPage(CmsPage page)
		{
			Store.WritePage(false, page.ID, page.Url, page.Title, page.Description, page.Keywords, page.ContentText, page.MasterPage, page.Enabled);
		}

		public static void UpdatePage(CmsPage page)
		{
			Store.WritePage(true, page.ID, page.Url, page.Title, page.Description, page.Keywords, page.ContentText, page.MasterPage, page.Enabled);
		}

		public static void TogglePageStatus(string url)
		{
			Store.TogglePageStatus(url);
		}

		public static void SetupTable()
		{
			Store.SetupTable();
		}
	}
}
