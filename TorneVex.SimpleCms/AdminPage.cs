using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Reflection;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace TorneVex.SimpleCms
{
    /// <summary>
    /// Builds its whole control tree in code during OnPreInit, since there is no markup. Render
    /// wraps the tree in an html element and, when the page list could not be read, puts the setup
    /// instructions first.
    /// </summary>
    class AdminPage : CmsPageBase
    {
        private const string setupQS = "setupdb";
        private const string toggleQS = "toggle";

        private HtmlHead pageHead;
        private Panel header;
        private HtmlGenericControl pageBody;
        private HtmlForm myForm;
        private ScriptManager myManager;
        private Table pagesTable;
        private Panel myiFramePanel;

        // keep track of all pages for display
        private List<CmsPage> allPages = null;

        // user cannot add or delete new pages if database cannot be reached
        private bool databaseError = false;

        public AdminPage()
        {
            
        }

        protected override void OnPreInit(EventArgs e)
        {
            base.OnPreInit(e);
            // start off by ensuring configuration and admin page exists
            if (CmsConfig != null)
            {
                // Lets ResolveUrl and ResolveClientUrl below resolve relative paths against the
                // configured admin page. When CmsConfig is null nothing is built, and Render shows
                // the configuration help instead.
                AppRelativeVirtualPath = CmsConfig.AdminPage;
            }
            else return;
            
            // try getting the list of pages
            try
            {
                // Only a SqlException is caught here; any other failure from SelectAll propagates.
                allPages = CmsPage.SelectAll();
            }
            catch (SqlException)
            {
                // No controls are built on this path, so Render outputs only the script and the
                // database instructions. OnLoad still runs, which is what lets the setupdb request
                // through.
                databaseError = true;
                return;
            }
            
            // create the head
            pageHead = new HtmlHead();
            pageHead.Title = "Administration Page";
            // link to style sheet for this page
            HtmlLink cssLink = new HtmlLink();
            // The name must match an embedded resource exposed through a WebResource attribute on
            // the assembly, otherwise the stylesheet request fails.
            cssLink.Href = ClientScript.GetWebResourceUrl(this.GetType(), "TorneVex.SimpleCms.styles.css");
            cssLink.Attributes.Add("rel", "stylesheet");
            cssLink.Attributes.Add("type", "text/css");
            pageHead.Controls.Add(cssLink);

            //includes our javascript functions for enabling/disabling
            pageHead.Controls.Add(GetJavaScript());

            
            // create the body
            pageBody = new HtmlGenericControl("body");

            // create the form
            myForm = new HtmlForm();
            myForm.ID = "frm";

            // create our page's header
            CreateHeader();

            // add a script manager
            myManager = new ScriptManager();
            // Added as the form's first child below; a ScriptManager has to sit inside a server
            // form.
            myManager.EnablePartialRendering = true;
            myManager.ID = "sm1";

            // this is the panel that holds the edit controls
            myiFramePanel = new Panel();
            myiFramePanel.ID = "iframepanel";

            // build table if there are pages
            if (allPages != null)
            {
                // BuildCmsPageTable assigns pagesTable, which must happen before the form is
                // assembled below.
                BuildCmsPageTable(allPages);
            }

            Panel newPagePanel = new Panel();
            newPagePanel.CssClass = "newPageBottom";
            // Same icon as the header link, shifted 2px so it clears the left edge of the bottom
            // panel.
            newPagePanel.Style.Add("background", "url('" + ClientScript.GetWebResourceUrl(this.GetType(), "TorneVex.SimpleCms.Images.newdoc.gif") + "') no-repeat 2px");

            HyperLink newPage = new HyperLink();
            newPage.Text = "Create New Page";
            // EditPage is usually app-relative, for example "~/edit.cmsx", which HyperLink
            // resolves when it renders.
            newPage.NavigateUrl = CmsConfig.EditPage;
            newPagePanel.Controls.Add(newPage);

            // Add controls to the main form
            myForm.Controls.Add(myManager);
            // The order of these adds is the order on screen: header, page table, bottom link,
            // version line, then the edit panel.
            myForm.Controls.Add(header);
            myForm.Controls.Add(pagesTable);
            myForm.Controls.Add(newPagePanel);
            myForm.Controls.Add(GetVersionInfo());
            myForm.Controls.Add(myiFramePanel);

            // add the form into the body
            pageBody.Controls.Add(myForm);
            
            // add the head and body into the page
            Controls.Add(pageHead);
            // Head and body go straight into the page's own Controls, with no surrounding html
            // tag; Render writes that tag.
            Controls.Add(pageBody);
        }

        /// <summary>
        /// Query-string actions. Response.Redirect ends the request, so at most one action runs per
        /// request. Redirecting to the bare admin URL drops the query string, so a refresh does not
        /// repeat the action.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // check to see if the setup was requested
            if (Request.QueryString[setupQS] != null && Request.QueryString[setupQS] == "1")
            {
                DataHelper.SetupTable();
                Response.Redirect(CmsConfig.AdminPage);
            }

            // if toggle is not null, toggle the page specified and redirect
            if (Request.QueryString[toggleQS] != null && Request.QueryString[toggleQS] != string.Empty)
            {
                // The value is the page Url passed by DisablePage or EnablePage; the server flips
                // the page's current status.
                CmsPage.ToggleStatus(Request.QueryString[toggleQS], this);
                Response.Redirect(CmsConfig.AdminPage);                
            }
        }

        /// <summary>
        /// Renders the HTML markup and informs the user that the required configuration section is not
        /// configured properly
        /// </summary>
        /// <param name="writer"></param>
        protected void RenderConfigError(HtmlTextWriter writer)
        {
            // Render writes no html tag on this path, so this method opens and closes the document
            // itself.
            RenderBeginning(writer, "Administrative Page", "", "");
            writer.WriteLine("<div><h1>Simple CMS was unable to find all or part of its custom configuration settings.</h1></div><br />");
            writer.WriteLine("<div>Please verify that the Simple CMS configurations are in your configuration file. The following is an example of the sections Simple CMS needs, which should be in your configuration file. This needs to be customized before it is placed in your configuration file. If a section all ready exists in your configuration file then just add the child content from these.</div><br />");
            // The samples are HTML-encoded (&lt; and &quot;) so the browser shows the XML as text
            // instead of parsing it as markup.
            writer.WriteLine("<div>\r\n                &lt;configSections&gt;<br />\r\n\t\t        &lt;section name=&quot;SimpleCms&quot; type=&quot;TorneVex.SimpleCms.CmsConfigSectionHandler, TorneVex.SimpleCms&quot;/&gt;<br />\r\n\t            &lt;/configSections&gt;<br />\r\n                </div><br />");
            writer.WriteLine("<div>\r\n                &lt;connectionStrings&gt;<br />\r\n\t\t        &lt;add name=&quot;CmsDb&quot; connectionString=&quot;Data Source=localhost;Initial Catalog=SimpleCms;uid=CmsUser;pwd=SimpleCms;&quot; providerName=&quot;System.Data.SqlClient&quot;/&gt;<br />\r\n\t            &lt;/connectionStrings&gt;</div><br />");
            writer.WriteLine("<div> \r\n                &lt;system.web&gt;<br />\r\n                &lt;httpHandlers&gt;<br />\r\n                &lt;add verb=&quot;*&quot; path=&quot;CMS/*.aspx&quot; type=&quot;TorneVex.SimpleCms.CmsPageFactory&quot;/&gt;<br />\r\n                &lt;add verb=&quot;*&quot; path=&quot;*.cmsx&quot; type=&quot;TorneVex.SimpleCms.CmsPageFactory&quot;/&gt;<br />\r\n                &lt;/httpHandlers&gt;<br />\r\n                &lt;/system.web&gt;<br />\r\n                </div><br />");
            // These attribute names are the ones CmsSettings reads; all are required there, while
            // theme is optional and not shown.
            writer.WriteLine("<div> \r\n                &lt;SimpleCms <br />\r\n                    connectionStringName=&quot;CmsDb&quot; <br />\r\n                    masterPage=&quot;MasterPage.master&quot; <br />\r\n                    adminPage=&quot;~/admin.cmsx&quot; <br />\r\n                    editPage=&quot;~/edit.cmsx&quot; <br />\r\n                    defaultFileExtension=&quot;.cmsx&quot; /&gt; </div><br />");

            RenderEnd(writer);
        }

        /// <summary>
        /// Build the javascript that runs client side for toggling a pages enabled status.
        /// </summary>
        /// <returns>A LiteralControl which contains the markup which a javascript element needs.</returns>
        protected LiteralControl GetJavaScript()
        {
            // Needs CmsConfig to be non-null. Both DisablePage and EnablePage send "toggle"
            // because OnLoad only flips the status. SetupDB sends setupdb=1, which OnLoad answers
            // by creating the table.
            return new LiteralControl(@"
                    <script type='text/javascript'>
                    <!--
                        function DisablePage(url)
                        {
                            window.location='" + ResolveUrl(CmsConfig.AdminPage) + @"?toggle=' + url;
                        }
                        function EnablePage(url)
                        {
                            window.location='" + ResolveUrl(CmsConfig.AdminPage) + @"?toggle=' + url;
                        }
                        function SetupDB(pageId)
                        {
                            window.location='" + ResolveUrl(CmsConfig.AdminPage) + @"?setupdb=1';
                        }
                        
                    //-->
                    </script>");
        }

        /// <summary>
        /// Get the version for Simple CMS and display it at the bottom
        /// of the admin page along with the copyright
        /// </summary>
        /// <returns>A LiteralControl which contains the HTML for the version string and copyright</returns>
        protected LiteralControl GetVersionInfo()
        {
            // get current version on assembly using reflection
            string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // default copyright of empty string
            string copy = string.Empty;

            // loop through custom attributes to find copyright
            foreach (object copyright in Assembly.GetExecutingAssembly().GetCustomAttributes(false))
            {
                // find the one we are looking for, copyright
                if (copyright.GetType() == typeof(AssemblyCopyrightAttribute))
                {
                    // AssemblyCopyrightAttribute allows only one instance, so at most one match is
                    // found; with none, copy stays empty.
                    AssemblyCopyrightAttribute cpObj = copyright as AssemblyCopyrightAttribute;
                    copy = cpObj.Copyright;
                }
            }

            // return the version string and copyright string as a LiteralControl to be added to our page
            return new LiteralControl("<div align='center' class='copyright'><strong>Simple CMS</strong> Version " + version + " " + copy + "</div>");
        }

        /// <summary>
        /// Builds the header for the admin page
        /// </summary>
        protected void CreateHeader()
        {
            // create new panel like the other admin page table headers
            header = new Panel();
            header.CssClass = "header";
            // The shorthand sets the color #910000 behind an image anchored to the bottom, so the
            // color fills any area the image leaves.
            header.Style.Add("background", "#910000 url('" + ClientScript.GetWebResourceUrl(this.GetType(), "TorneVex.SimpleCms.Images.header-bkgd.gif") + "') bottom");

            Panel title = new Panel();
            title.CssClass = "headerTitle";
            title.Controls.Add(new LiteralControl("Simple CMS v" + Assembly.GetExecutingAssembly().GetName().Version.ToString()));
        
            Panel newPage = new Panel();
            newPage.CssClass = "newPage";
            newPage.Style.Add("background", "url('" + ClientScript.GetWebResourceUrl(this.GetType(), "TorneVex.SimpleCms.Images.newdoc.gif") + "') no-repeat");

            HyperLink newPageLink = new HyperLink();
            newPageLink.Text = "Create New Page";
            newPageLink.NavigateUrl = CmsConfig.EditPage;

            newPage.Controls.Add(newPageLink);
            header.Controls.Add(title);
            header.Controls.Add(newPage);
        }
        
        /// <summary>
        /// Writes only a fragment. The button relies on the SetupDB function that Render writes
        /// just before this.
        /// </summary>
        protected void RenderSqlException(HtmlTextWriter writer)
        {
            writer.WriteLine("<div><h1>Simple CMS cannot establish a connection to the Database.</h1></div><br />");
            writer.WriteLine("<div>Please make sure that the information specified in the connection string section of the configuration file is correct. Below is an example (this example needs to be customized)</div><br />");
            writer.WriteLine("<div>\r\n                    &lt;connectionStrings&gt;<br />\r\n\t\t            &lt;add name=&quot;CmsDb&quot; connectionString=&quot;Data Source=localhost;Initial Catalog=SimpleCms;uid=CmsUser;pwd=SimpleCms;&quot; providerName=&quot;System.Data.SqlClient&quot;/&gt;<br />\r\n\t                &lt;/connectionStrings&gt;</div><br />");
            writer.WriteLine("<div>Click the 'Setup Database' button to configure the database using the connection string specified in your configuration file. You MUST have a working connection string to a database with a login account which has access to create the required table. This account will also need permission to perform standard SQL commands on the database. Make sure that the ASP.NET account also has access to select from the database, or users will not be able to view these pages you create.</div><br />");
            writer.WriteLine("<input type='button' value='Setup Database' onclick='SetupDB()' />");
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Any one of the three being null means the configuration section is incomplete; only
            // the help text is written.
            if (CmsConfig == null || CmsConfig.AdminPage == null || CmsConfig.ConnectionString == null)
            {
                RenderConfigError(writer);
            }
            else
            {
                // start off with the html tags
                
                writer.RenderBeginTag(HtmlTextWriterTag.Html);

                // OnPreInit added no controls on this path, so the html element holds just the
                // script and these instructions.
                if (databaseError)
                {
                    GetJavaScript().RenderControl(writer);
                    RenderSqlException(writer);
                }

                base.Render(writer);

                // Closes the html element opened by RenderBeginTag above.
                writer.RenderEndTag();
            }
        }

        /// <summary>
        /// Two header rows, then one row per page with four cells each: edit, status, title, path.
        /// An empty list leaves only the header rows.
        /// </summary>
        protected void BuildCmsPageTable(List<CmsPage> pageData)
        {
            // create a new table, the table helper class is used to create tables easily and quickly
            pagesTable = TableHelper.CreateTable();
            // set the table's class up so we can get the specific style (.pagetable)
            pagesTable.CssClass = "pagetable";

            pagesTable.Width = new Unit("100%");
            
            // create a row in the table for the header information
            TableRow row = new TableRow();
            pagesTable.Rows.Add(row);
            // add a header cell to the table row and set it's class (.tablehead)
            TableCell headCell = TableHelper.AddHeaderCell(row, @"<h3><b>Managed Pages</b></h3>");
            // Spans the four columns that the sub-head and data rows use.
            headCell.ColumnSpan = 4;
            headCell.CssClass = "tablehead";

            // create another row for the table header information (sub-head info)
            TableRow subHeadRow = new TableRow();
            subHeadRow.CssClass = "tablesubhead";
            pagesTable.Rows.Add(subHeadRow);
            // add each cell to the second row
            TableHelper.AddHeaderCell(subHeadRow, "Edit Page");
            TableHelper.AddHeaderCell(subHeadRow, "Status");
            TableHelper.AddHeaderCell(subHeadRow, "Page Title (Click to view)");
            TableHelper.AddHeaderCell(subHeadRow, "File Path/Name");

            // variable to hold our new row, since we are going to have a new row for each page
            TableRow myrow;
            // counter for alternating row colors, easier to read rows
            int i = 0;

            // buid the rows for the CMS pages
            // loop through all pages
            foreach (CmsPage page in pageData)
            {
                // create a new row for the page
                myrow = new TableRow();
                // alternating row colors
                if (i % 2 == 0)
                {
                    // i counts rows: 0, 2, 4 use tablerow and 1, 3, 5 use tablealtrow.
                    myrow.CssClass = "tablerow";
                }
                else
                {
                    myrow.CssClass = "tablealtrow";
                }
                i++;
                // create our TableCells and add to our rows
                
                // here we create a new cell which is manual since it holds an image for our edit page
                TableCell editCell = new TableCell();
                // get the path of the image from the Assembly's resources via ClientScript.GetWebResourceUrl()
                string editURL = ClientScript.GetWebResourceUrl(this.GetType(), "TorneVex.SimpleCms.Images.editgrid.gif");
                // use a generic HtmlControl, HtmlAnchor to build a link which will be put in our editCell
                HtmlAnchor editLink = new HtmlAnchor();
                // The href built next opens the edit page with the page ID in the query-string key
                // Resources.PageIdQueryString.
                editLink.InnerHtml = "<img src='" + editURL + "' alt='Edit Page' border='0' />";
                // href to the edit page with the page id
                editLink.HRef = ResolveClientUrl(CmsConfig.EditPage) + "?" + Resources.PageIdQueryString + "=" + page.ID;
                //add the HtmlAnchor to the cell and add the cell to the row
                editCell.Controls.Add(editLink);
                myrow.Cells.Add(editCell);

                // add the cell for status by using TableHelper.AddCell, which is a overloaded method
                if (page.Enabled)
                {
                    string imgURL = ClientScript.GetWebResourceUrl(this.GetType(), "TorneVex.SimpleCms.Images.enabled.gif");
                    // Url is JavaScript-encoded for the quoted argument and then attribute-encoded
                    // for the single-quoted onclick. The browser undoes the attribute encoding
                    // before running the script, so the two must be applied in this order.
                    TableHelper.AddCell(myrow, "<img src='" + imgURL + "' alt='Click to disable' onclick='DisablePage(\"" + HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(page.Url)) + "\")' />");
                }
                else
                {
                    string imgURL = ClientScript.GetWebResourceUrl(this.GetType(), "TorneVex.SimpleCms.Images.disabled.gif");
                    TableHelper.AddCell(myrow, "<img src='" + imgURL + "' alt='Click to enable' onclick='EnablePage(\"" + HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(page.Url)) + "\")' />");
                }

                // add the cell for page title, and have it link to the real URL of the CMS page
                if(page.Enabled)
                    TableHelper.AddCell(myrow, page.Title, page.Url);
                else
                    TableHelper.AddCell(myrow, page.Title);

                // add the cell for the path/filename, and have it link to the real URL of the CMS page
                if(page.Enabled)
                    TableHelper.AddCell(myrow, page.Url, page.Url);
                else
                    TableHelper.AddCell(myrow, page.Url);

                // finally add our row to the table
                pagesTable.Rows.Add(myrow);
            }
        }
    }
}
