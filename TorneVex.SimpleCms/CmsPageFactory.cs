using System;
using System.Configuration;
using System.Web;

namespace TorneVex.SimpleCms
{
	/// <summary>
	/// The handler factory that web.config registers for the CMS urls: the admin url, or any url while
	/// the configuration section is missing, gives the admin page; the edit url gives the edit page;
	/// every other url is a stored page.
	/// </summary>
	public class CmsPageFactory : IHttpHandlerFactory
	{
		public IHttpHandler GetHandler(HttpContext context, string requestType, string url, string pathTranslated)
		{
			CmsSettings settings = (CmsSettings)ConfigurationManager.GetSection(Resources.ConfigSection);
			string path = context.Request.AppRelativeCurrentExecutionFilePath;
			if (settings == null || string.Equals(path, settings.AdminPage, StringComparison.OrdinalIgnoreCase))
			{
				return new AdminPage();
			}
			if (string.Equals(path, settings.EditPage, StringComparison.OrdinalIgnoreCase))
			{
				return new FenreTia.SimpleCms.EditPage();
			}
			return new ContentPage();
		}

		public void ReleaseHandler(IHttpHandler handler)
		{
		}
	}
}
