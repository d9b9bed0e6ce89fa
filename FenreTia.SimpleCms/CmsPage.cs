using System;
using System.Data;
using System.Web.Caching;
using System.Collections.Generic;
using TorneVex.SimpleCms;

namespace FenreTia.SimpleCms
{
	/// <summary>
	/// One CMS page row. Every instance carries a DataHelper built on the static connection string.
	/// </summary>
	public class CmsPage
	{
		#region Fields
		private readonly DataHelper _dataHelper;
		private int _id;
		private string _url;
		private string _title;
		private string _description;
		private string _keywords;
		private string _contentText;
		private string _masterPage;
		private bool _enabled;
		#endregion
		#region Constructors
		
		public CmsPage() : this(new DataHelper(CmsSettings.StaticConnectionString))
		{
		}

		private CmsPage(DataHelper dataHelper)
		{
			_dataHelper = dataHelper;
		}
		
		public CmsPage(DataRow pageData) : this(new DataHelper(CmsSettings.StaticConnectionString))
		{
			SetPageData(pageData);
		}
		
		/// <summary>
		/// If no row has this URL, the fields stay at their defaults, with Id 0 and strings null.
		/// </summary>
		public CmsPage(string url) : this(new DataHelper(CmsSettings.StaticConnectionString))
		{
			DataRow pageData = _dataHelper.SelectPage(url);
			if (pageData != null)
			{
				SetPageData(pageData);
			}
		}
		
		public CmsPage(int id) : this(new DataHelper(CmsSettings.StaticConnectionString))
		{
			DataRow pageData = _dataHelper.SelectPage(id);
			if (pageData != null)
			{
				SetPageData(pageData);
			}
		}
        
		/// <summary>
		/// Column names must match the data store. Enabled must hold a boolean, or the cast throws.
		/// </summary>
		private void SetPageData(DataRow pageData) 
		{
			Id = int.Parse(pageData["Id"].ToString());
			Url = pageData["Url"].ToString();
			Title = pageData["Title"].ToString();
			Description = pageData["Description"].ToString();
			Keywords = pageData["Keywords"].ToString();
			ContentText = pageData["ContentText"].ToString();
			MasterPage = pageData["MasterPage"].ToString();
			Enabled = (bool)pageData["Enabled"];
			
		}
		
		#endregion
		#region Properties
		public int Id {
			get { return _id; }
			set { _id = value; }
		}
		
		public string Url {
			get { return _url; }
			set { _url = value; }
		}
		
		public string Title {
			get { return _title; }
			set { _title = value; }
		}
		
		public string Description {
			get { return _description; }
			set { _description = value; }
		}
		
		public string Keywords {
			get { return _keywords; }
			set { _keywords = value; }
		}
		
		public string ContentText {
			get { return _contentText; }
			set { _contentText = value; }
		}
		
		public string MasterPage {
			get { return _masterPage; }
			set { _masterPage = value; }
		}
		
		public bool Enabled {
			get { return _enabled; }
			set { _enabled = value; }
		}
		
		#endregion
		#region Class Methods
		/// <summary>
		/// Will attempt to find the cmspage in the current cache.
		/// On a cache miss it will pull the cmspage and repopulate
		/// the cache.
		/// </summary>
		public static CmsPage SelectByUrl(string url, Cache cache)
		{
			// The cache key is the URL alone. A missing page is also cached, as an empty CmsPage.
			CmsPage myPage = cache[url] as CmsPage;
            if (myPage == null)
            {
                myPage = new CmsPage(url);
				cache.Insert(url, myPage);
            }			
            return myPage;
		}
		
		public static List<CmsPage> SelectAll() 
		{
			DataHelper dataHelper = new DataHelper(CmsSettings.StaticConnectionString);
			DataTable pages = dataHelper.SelectAllPages();
			List<CmsPage> cmspages = null;
			if(pages != null)
			{
				cmspages = new List<CmsPage>(pages.Rows.Count);
				foreach(DataRow pageData in pages.Rows)
				{
					cmspages.Add(new CmsPage(pageData));
				}
			}
			return cmspages;
		}
		
		#endregion
		#region Instance Methods
		/// <summary>
		/// Will insert if the ID is 0 and update if an ID exists.
		/// </summary>
		public void Save(System.Web.UI.Page myPage) 
		{
			// Id 0 means not yet stored. After an update or insert, the cached copy under Url is
			// dropped so readers reload it.
			if (Id > 0)
			{
				// the copy cached under the stored Url goes too, as Url may have been changed
				myPage.Cache.Remove(new CmsPage(Id).Url);
				_dataHelper.UpdatePage(this);
				//clear cache
				if (myPage.Cache[Url] != null)
				{
					myPage.Cache.Remove(Url);
				}
			}
			else
			{
				_dataHelper.InsertPage(this);
				myPage.Cache.Remove(Url);
			}
		}
		
		/// <summary>
		/// Flips the stored enabled flag, then evicts the cached copy so the change is visible.
		/// </summary>
		public static void ToggleStatus(string url, System.Web.UI.Page myPage)
		{
			DataHelper _dataHelper = new DataHelper(CmsSettings.StaticConnectionString);
			_dataHelper.TogglePageStatus(url);
			// remove from cache
			if (myPage.Cache[url] != null)
			{
				myPage.Cache.Remove(url);
			}
		}
		
		#endregion
	}
}
