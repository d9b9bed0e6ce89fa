using System;
using System.Data;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;

namespace TorneVex.SimpleCms
{
    // This class represents a page in the database.
    public class CmsPage
    {
        /// <summary>
        /// An _id of zero or less marks a page not yet stored, which Save treats as an insert.
        /// </summary>
        private int _id;
        private string _url;
        private string _title;
        private string _description;
        private string _keywords;
        private string _contentText;
        private string _masterPage;
        private bool _enabled;

        // An empty constructor.
        public CmsPage() { }

        // A private constructor. This is used by the SelectAll()
        // method to populate a List(of CmsPage) collection.
        private CmsPage(DataRow pageData)
        {
            // Enabled is cast directly, so a DBNull in that column throws InvalidCastException,
            // while the string columns read as empty text.
            this.ID = int.Parse(pageData["Id"].ToString());
            this.Url = pageData["Url"].ToString();
            this.Title = pageData["Title"].ToString();
            this.Description = pageData["Description"].ToString();
            this.Keywords = pageData["Keywords"].ToString();
            this.ContentText = pageData["ContentText"].ToString();
            this.MasterPage = pageData["MasterPage"].ToString();
            this.Enabled = (bool)pageData["Enabled"];
        }

        // Create a page based on the page url argument.
        public CmsPage(string url)
        {
            DataRow pageData = DataHelper.SelectPage(url);

            if (pageData != null)
            {
                this.ID = int.Parse(pageData["Id"].ToString());
                this.Url = pageData["Url"].ToString();
                this.Title = pageData["Title"].ToString();
                this.Description = pageData["Description"].ToString();
                this.Keywords = pageData["Keywords"].ToString();
                this.ContentText = pageData["ContentText"].ToString();
                this.MasterPage = pageData["MasterPage"].ToString();
                this.Enabled = (bool)pageData["Enabled"];
            }
        }

        // Create a page based on the page id argument.
        public CmsPage(int id)
        {
            // Unlike the url constructor there is no null check, so an id with no matching row
            // throws when the fields are read.
            DataRow pageData = DataHelper.SelectPage(id);

            this.ID = int.Parse(pageData["Id"].ToString());
            this.Url = pageData["Url"].ToString();
            this.Title = pageData["Title"].ToString();
            this.Description = pageData["Description"].ToString();
            this.Keywords = pageData["Keywords"].ToString();
            this.ContentText = pageData["ContentText"].ToString();
            this.MasterPage = pageData["MasterPage"].ToString();
            this.Enabled = (bool)pageData["Enabled"];
        }

        #region Properties

        // Define some public properties that can be used to get/set 
        // the values

        // The ID of the record in Page table
        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }

        // The Url of the Page
        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        // The title of the Page. This will end up in the
        // title meta tag
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }
        // The description of the page. This will end up in the
        // description meta tag
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        // The keywords for the page. This will end up in the
        // keywords meta tag
        public string Keywords
        {
            get { return _keywords; }
            set { _keywords = value; }
        }

        // The copy for the page. This includes any HTML/Markup
        public string ContentText
        {
            get { return _contentText; }
            set { _contentText = value; }
        }

        // The Master Page for the page.
        public string MasterPage
        {
            get { return _masterPage; }
            set { _masterPage = value; }
        }

        // A flag that indicates whether or not the page
        // shows up in the SiteMap or is visible on the site.
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        #endregion

        // Select a page based on the page url from the database.
        // This also checks  to see whether the page exists in 
        // Cache and uses it if it is there.
        public static CmsPage SelectByUrl(string url, Page myPage)
        {
            // The cache is keyed by the raw url string, so Save and ToggleStatus must remove
            // entries with exactly the same url text or stale copies stay cached.
            CmsPage thisPage = (myPage.Cache[url] as CmsPage);

            if (thisPage == null)
            {
                // A constructor never yields null, so a url with no matching row is still inserted
                // into the cache as an empty page with ID 0 and null strings.
                thisPage = new CmsPage(url);
                if (thisPage != null)
                {
                    // Insert without an expiry keeps the entry until it is removed or evicted;
                    // only Save and ToggleStatus remove it here.
                    myPage.Cache.Insert(url, thisPage);
                }
            }

            return thisPage;
        }

        // Select all pages from the database and copy the
        // results into a List<> typed object.
        public static List<CmsPage> SelectAll()
        {
            DataTable dtPages = DataHelper.SelectAllPages();
            
            // Callers get null, not an empty list, when the helper returns no table; an empty
            // table gives an empty list.
            List<CmsPage> CmsPages = null;
            if (dtPages != null)
            {
                // Presizing to the row count avoids regrowing the list while rows are copied.
                CmsPages = new List<CmsPage>(dtPages.Rows.Count);
                foreach (DataRow page in dtPages.Rows)
                {
                    CmsPages.Add(new CmsPage(page));
                }
            }

            return CmsPages;
        }

        // Save the current page to the database
        public void Save(Page myPage)
        {
            // Check to see if this is an update, or an insert by 
            // checking the value of _id.

            if (this.ID > 0)
            {
                // Remove the copy cached under the stored url, which Url may have replaced.
                myPage.Cache.Remove(new CmsPage(this.ID).Url);

                // handle this as an Update
                DataHelper.UpdatePage(this);

                // Remove the page from the cache because it
                // was updated.
                if (myPage.Cache[this.Url] != null)
                {
                    myPage.Cache.Remove(this.Url);
                }

            }
            else
            {
                // handle this as a new insert
                DataHelper.InsertPage(this);

                // Remove the empty page cached while no row had this url.
                myPage.Cache.Remove(this.Url);
            }
        }

        // Toggle the Enabled flag for the page.
        public static void ToggleStatus(string url, Page myPage)
        {
            // The cache is cleared after the database call, so if the toggle throws, the cached
            // copy is left as it was.
            DataHelper.TogglePageStatus(url);

            // Remove the page from the cache because it
            // was updated.
            if (myPage.Cache[url] != null)
            {
                myPage.Cache.Remove(url);
            }
        }
    }
}
