using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.SessionState;
using System.IO;
using System.Data.SqlClient;

namespace TorneVex.SimpleCms
{
    /// <summary>
    /// IRequiresSessionState makes session state available to the page.
    /// </summary>
    class ContentPage : CmsPageBase, IRequiresSessionState
    {
        private string _pageTitle;
        private HtmlMeta _description;
        private HtmlMeta _keywords;
        private string _masterPage;

        public ContentPage()
        {

        }

        protected override void OnPreInit(EventArgs e)
        {
            base.OnPreInit(e);

            // get the cms page from the database based on the url
            CmsPage cmsPage;

            // pull page data from the database, which needs to exist as a CmsPage object
            try
            {
                // A database failure is reported as 404 page-not-found, keeping the SqlException
                // as the inner exception.
                cmsPage = CmsPage.SelectByUrl(Request.AppRelativeCurrentExecutionFilePath, this);
            }
            catch (SqlException sqlEx)
            {
                throw new HttpException(404, Resources.ErrorMessage404, sqlEx);
            }
            
            // make sure we know what url was called to get to the page
            this.AppRelativeVirtualPath = cmsPage.Url;
            
            // get master page
            if (string.IsNullOrEmpty(cmsPage.MasterPage))
            {
                // A page's own master page overrides the configured one; null or empty falls back.
                _masterPage = CmsConfig.MasterPage;
            }
            else
            {
                _masterPage = cmsPage.MasterPage;
            }

            // verify that master page exists, then add to page
            try
            {
                // The check turns a missing file into CmsConfigException MasterPage. Config
                // exceptions are rethrown as they are; anything else, such as a MapPath failure,
                // is wrapped as Other.
                if (File.Exists(Server.MapPath(_masterPage)))
                {
                    // set the page's master page
                    MasterPageFile = _masterPage;
                }
                else
                {
                    throw new CmsConfigException(new CmsConfigException(), ExceptionType.MasterPage);
                }
            }
            catch (CmsConfigException noMasterPage)
            {
                throw noMasterPage;
            }
            catch (Exception ex)
            {
                throw new CmsConfigException(ex, ExceptionType.Other);
            }

            // if the theme property is not empty, set the page's Theme property to be the theme specified
            // in the configuration file.
            if (!string.IsNullOrEmpty(CmsConfig.Theme))
            {
                // Theme can only be set during PreInit, so it has to be set here.
                Theme = CmsConfig.Theme;
            }

            // add our content template to the page's default content placeholder
            
            AddContentTemplate(Resources.DefaultContentPlaceHolder, new CmsContent(cmsPage.ContentText));

            // set the title, description, and keywords
            _pageTitle = Server.HtmlEncode(cmsPage.Title);

            // create the meta tags and add to the page
            _description = new HtmlMeta();
            _description.Name = "Description";
            _description.Attributes["content"] = Server.HtmlEncode(cmsPage.Description);

            _keywords = new HtmlMeta();
            _keywords.Name = "Keywords";
            _keywords.Attributes["content"] = Server.HtmlEncode(cmsPage.Keywords);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // add the title to the head
            Title = _pageTitle;     

            // add the meta tags to the head
            foreach (Control myControl in Master.Controls)
            {
                // Only direct children of the master page are checked, and the type must be
                // exactly HtmlHead.
                if (myControl.GetType() == typeof(HtmlHead))
                {
                    myControl.Controls.Add(_description);
                    myControl.Controls.Add(_keywords);
                }
            }

            base.Render(writer);
        }
    }
}
