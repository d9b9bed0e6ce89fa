/*
 * Builds an edit form for one CMS page entirely in code, and on a postback reads the submitted
 * values and stores them. CreateControls and CreateHeader create the controls, and OnPreInit lays
 * them out in a four-row table inside the form, body and head. When the page-id query value is
 * present, OnPreInit also fills the fields from the stored page. On a postback, Render acts on the
 * clicked button before writing any output: Cancel redirects to the admin page, and any other
 * postback goes through SaveButton_Click. SaveButton_Click checks the input with ValidateForm,
 * then either shows the errors in a label or saves the page and redirects.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.Configuration;
using AjaxControlToolkit;

namespace TorneVex.SimpleCms
{
	/// <summary>
	/// Gets CmsConfig from CmsPageBase, which reads the settings section when the page object is
	/// constructed.
	/// </summary>
	class EditPage : CmsPageBase
	{
		#region declarations

		HtmlHead	_head;
		HtmlGenericControl _body;
		HtmlForm	_form;
		ScriptManager	_scriptManager;

		HoverMenuExtender _hoverExtender;
		TextBoxWatermarkExtender _urlWaterExtender;
		TextBoxWatermarkExtender _titleWaterExtender;

		Panel		_header;
		
		HtmlTable	_table;
		
		Label		_errorMessage;


		/// <summary>
		/// The IDs that CreateControls gives these inputs are also the Request.Form keys that
		/// SaveButton_Click reads, so an ID and its key must change together.
		/// </summary>
		TextBox		_titleBox;
		TextBox		_urlBox;
		Image		_urlToolTipImage;
		Panel       _urlToolTip;

		TextBox		_description;
		TextBox		_keywords;
		FreeTextBoxControls.FreeTextBox _contentBox;
		CheckBox	_enabledBox;
		TextBox		_masterPage;
		Button		_save;
		Button		_saveView;
		Button		_cancel;
		#endregion

		public EditPage()
		{
		}

        /// <summary>
        /// The controls are created here, before Init and before postback data loads, so the whole
        /// tree exists on every request, postbacks included.
        /// </summary>
        protected override void OnPreInit(EventArgs e)
        {
            // Without the settings section, the method returns before building any controls and
            // before calling base.OnPreInit.
            if (CmsConfig != null)
                AppRelativeVirtualPath = CmsConfig.EditPage;
            else return;

            CreateControls();

            HtmlLink link = new HtmlLink();
            // The stylesheet is an embedded resource, served through a WebResource url for this
            // type's assembly.
            link.Href = ClientScript.GetWebResourceUrl(GetType(), "TorneVex.SimpleCms.styles.css");
            link.Attributes.Add("rel","stylesheet");
            link.Attributes.Add("type","text/css");
            _head.Controls.Add(link);
            
            _table.Rows.Add( new HtmlTableRow());
            _table.Rows[0].Cells.Add(new HtmlTableCell());
    		_table.Rows[0].Cells[0].Controls.Add( new LiteralControl("<h6>Page Title</h6>"));
		    _table.Rows[0].Cells[0].ColSpan = 2;
            _table.Rows[0].Cells[0].Controls.Add(_titleBox);
            _table.Rows[0].Cells[0].Width = "50%";
		    _table.Rows[0].Cells[0].VAlign = "top";
		    _table.Rows[0].Cells.Add(new HtmlTableCell());
		    _table.Rows[0].Cells[1].Controls.Add( new LiteralControl("<h6>Page Path/Name</h6>"));
		    _table.Rows[0].Cells[1].Controls.Add(_urlToolTipImage);
		    _table.Rows[0].Cells[1].Controls.Add(_urlBox);
		    _table.Rows[0].Cells[1].Width = "50%";
		    _table.Rows[0].Cells[1].VAlign = "top";

		    _table.Rows.Add( new HtmlTableRow());
		    _table.Rows[1].Cells.Add(new HtmlTableCell());
		    _table.Rows[1].Cells[0].Controls.Add( new LiteralControl("<h6>Description</h6>"));
		    _table.Rows[1].Cells[0].ColSpan = 2;
		    _table.Rows[1].Cells[0].Controls.Add(_description);
		    _table.Rows[1].Cells[0].Width = "50%";
		    _table.Rows[1].Cells[0].VAlign = "top";
		    _table.Rows[1].Cells.Add(new HtmlTableCell());
		    _table.Rows[1].Cells[1].Controls.Add( new LiteralControl("<h6>Keywords</h6>"));
		    _table.Rows[1].Cells[1].Controls.Add(_keywords);
		    _table.Rows[1].Cells[1].Width = "50%";
		    _table.Rows[1].Cells[1].VAlign = "top";
		    
            _table.Rows.Add(new HtmlTableRow());
		    _table.Rows[2].Cells.Add(new HtmlTableCell());
		    // Row 3 holds three cells (enabled, master page and buttons), so the content cell
		    // spans three columns to cover the full width.
		    _table.Rows[2].Cells[0].ColSpan = 3;
		    _table.Rows[2].Cells[0].Controls.Add(new LiteralControl("<h6>Page Content</h6>"));
		    _table.Rows[2].Cells[0].Controls.Add(_contentBox);

		    _table.Rows.Add( new HtmlTableRow());
		    _table.Rows[3].Cells.Add(new HtmlTableCell());
		    _table.Rows[3].Cells[0].Controls.Add(new LiteralControl("<img src='" + ClientScript.GetWebResourceUrl(GetType(), "TorneVex.SimpleCms.Images.enabled.gif") + "' alt='Enabled'>"));            
		    _table.Rows[3].Cells[0].Controls.Add(_enabledBox);
		    _table.Rows[3].Cells.Add(new HtmlTableCell());
		    _table.Rows[3].Cells[1].Controls.Add(new LiteralControl("<h6>MasterPage</h6>"));
		    _table.Rows[3].Cells[1].Controls.Add(_masterPage);
		    _table.Rows[3].Cells.Add(new HtmlTableCell());
		    _table.Rows[3].Cells[2].Controls.Add(_cancel);
		    _table.Rows[3].Cells[2].Controls.Add(_save);
		    _table.Rows[3].Cells[2].Controls.Add(_saveView);
            
            // Fills the form from the stored page when an id is given; Convert.ToInt32 throws on a
            // value that is not numeric or is out of range.
            if (Request.QueryString[Resources.PageIdQueryString] != null)
		    {
			    int pageId = Convert.ToInt32(Request.QueryString[Resources.PageIdQueryString]);
			    CmsPage myPage = new CmsPage(pageId);
                if (myPage != null)
                { 
				    _urlBox.Text = myPage.Url;
				    _titleBox.Text = myPage.Title;
				    _description.Text = myPage.Description;
				    _keywords.Text = myPage.Keywords;
				    _contentBox.Text = myPage.ContentText;
				    _enabledBox.Checked = myPage.Enabled;
				    _masterPage.Text = myPage.MasterPage;
			    }
		    }
            
            // The ScriptManager is added ahead of the toolkit extenders that depend on it. The
            // tooltip panel and the extenders follow the controls they target by ID.
            _form.Controls.Add(_scriptManager);
            _form.Controls.Add(_errorMessage);
            _form.Controls.Add(_header);
		    _form.Controls.Add(_table);
		    _form.Controls.Add(GetVersionInfo());
		    _form.Controls.Add(_urlToolTip);
		    _form.Controls.Add(_hoverExtender);
		    _form.Controls.Add(_urlWaterExtender);
		    _form.Controls.Add(_titleWaterExtender);

		    _body.Controls.Add(_form);
            // Head and body go straight into the page's control collection; Render supplies the
            // surrounding html tag.
            Controls.Add(_head);
            Controls.Add(_body);

            base.OnPreInit(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

		#region Methods
		/// <summary>
		/// The extenders find their targets by fixed IDs ("TitleBox", "UrlBox", "urlhover",
		/// "urlpop"), so renaming a control also means changing the matching TargetControlID or
		/// PopupControlID.
		/// </summary>
		protected void CreateControls()
		{
			_head = new HtmlHead();
			_head.Title = "Simple CMS Edit";
			_body = new HtmlGenericControl("body");
			_form = new HtmlForm();
			_form.ID = "frm";
			_form.Method = "post";
            _form.Attributes.Add("onsubmit","return ValidateForm()");
			
			_scriptManager = new ScriptManager();
			_scriptManager.EnablePartialRendering = true;
			_scriptManager.ID = "sm1";

			// Shows the "urlpop" tip panel below the "urlhover" info image while the pointer rests
			// on the image.
			_hoverExtender = new HoverMenuExtender();
			_hoverExtender.ID = "he1";
			_hoverExtender.PopupControlID = "urlpop";
			_hoverExtender.TargetControlID = "urlhover";
			_hoverExtender.PopupPosition = HoverMenuPopupPosition.Bottom;
			_hoverExtender.PopDelay = 50;
			_titleWaterExtender = new TextBoxWatermarkExtender();
			_titleWaterExtender.ID="twe";
			_titleWaterExtender.TargetControlID = "TitleBox";
			_titleWaterExtender.WatermarkText = "Enter a Title Here";
			_titleWaterExtender.WatermarkCssClass = "watermarked";

			_urlWaterExtender = new TextBoxWatermarkExtender();
			_urlWaterExtender.ID="uwe";
			_urlWaterExtender.TargetControlID = "UrlBox";
			_urlWaterExtender.WatermarkText = "Enter a Page Name Here (start with ~/)";
			_urlWaterExtender.WatermarkCssClass = "watermarked";
            
            CreateHeader();

			_table = new HtmlTable();
			_table.Border = 0;
			_table.Style.Add("width","100%");

			_errorMessage = new Label();
			_errorMessage.ID = "ErrorMessage";
			_errorMessage.Visible = false;
            
            _titleBox = new TextBox();
			_titleBox.ID="TitleBox";
			_titleBox.CssClass = "inputFields";
			_titleBox.MaxLength = 200;

            _urlBox = new TextBox();
			_urlBox.ID="UrlBox";
			_urlBox.CssClass = "inputFields";
			_urlBox.MaxLength = 200;

            _urlToolTipImage = new Image();
			_urlToolTipImage.ID = "urlhover";
			_urlToolTipImage.ImageUrl = ClientScript.GetWebResourceUrl(GetType(), "TorneVex.SimpleCms.Images.info.gif");
			_urlToolTipImage.AlternateText = "[Helpful Tips]";
			_urlToolTipImage.Style.Add("float", "right");
			_urlToolTipImage.Style.Add("margin-right", "5px");
            
            _urlToolTip = new Panel();
			_urlToolTip.ID = "urlpop";
			_urlToolTip.Width = new Unit("45%");
			_urlToolTip.Controls.Add(new LiteralControl("Please enter the absolute path and name of your page here. If editing a page, changing this path will move your page to the new path."));
			// The panel is hidden both ways so that it stays out of sight until the hover extender
			// shows it.
			_urlToolTip.Style.Add("visibility", "hidden");
			_urlToolTip.Style.Add("display", "none");
			_urlToolTip.CssClass = "tip";
            
            _description = new TextBox();
            _description.TextMode = TextBoxMode.MultiLine;
			_description.Columns = 40;
	        _description.Rows = 5;
	        _description.ID = "Description";
	        _description.CssClass = "inputFields";
	        _description.MaxLength = 500;

            _keywords = new TextBox();
            _keywords.TextMode = TextBoxMode.MultiLine;
	        _keywords.Columns = 40;
	        _keywords.Rows = 5;
	        _keywords.ID = "Keywords";
	        _keywords.CssClass = "inputFields";
	        _keywords.MaxLength = 500;

			_contentBox = new FreeTextBoxControls.FreeTextBox();		
			_contentBox.ID = "ContentBox";
			_contentBox.EnableHtmlMode = true;
			_contentBox.Width = new Unit("100%");

            _enabledBox = new CheckBox();
			_enabledBox.Text = "Enabled";
			_enabledBox.ID = "Enabled";
			// A new page starts out enabled; for an existing page the prefill in OnPreInit
			// overrides this.
			_enabledBox.Checked = true;

            _masterPage = new TextBox();
			_masterPage.ID = "MasterPage";
			_masterPage.CssClass="inputFields";
			// Defaults to the configured master page. CmsConfig is not null here, because
			// OnPreInit returns before CreateControls when the settings are missing.
			_masterPage.Text = CmsConfig.MasterPage;
			_masterPage.MaxLength = 200;

			_cancel = new Button();
			_cancel.ID = "cancel";
			_cancel.Text = "Cancel";

			_save = new Button();
			_save.ID = "save";
			_save.Text = "Save";


			_saveView = new Button();
			_saveView.ID = "saveview";
			_saveView.Text = "Save and View";
		}

		/// <summary>
		/// The "Create New Page" link points to the edit url without a page id, so it opens an
		/// empty form that saves as an insert.
		/// </summary>
		protected void CreateHeader()
		{
			_header = new Panel();
			_header.CssClass = "header";
			_header.Style.Add("background","#910000 url('" + ClientScript.GetWebResourceUrl(GetType(), "TorneVex.SimpleCms.Images.header-bkgd.gif") + "') bottom");
            
            Panel headerTitle = new Panel();
            headerTitle.CssClass = "headerTitle";
            headerTitle.Controls.Add(new LiteralControl("Simple CMS v" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString()));
            
            Panel headerButton = new Panel();
            headerButton.CssClass = "newPage";
            headerButton.Style.Add("background", "url('" + ClientScript.GetWebResourceUrl(GetType(), "TorneVex.SimpleCms.Images.newdoc.gif") + "') no-repeat");
            
            HyperLink link = new HyperLink();
            link.Text = "Create New Page";
            link.NavigateUrl = CmsConfig.EditPage;
            headerButton.Controls.Add(link);
            
            _header.Controls.Add(headerTitle);
            _header.Controls.Add(headerButton);
		    
		}

		protected LiteralControl GetVersionInfo()
		{
			string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
			string copyright = string.Empty;
			foreach (object myAttribute in System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(false))
			{
				if (myAttribute.GetType() == typeof(System.Reflection.AssemblyCopyrightAttribute))
				{
					System.Reflection.AssemblyCopyrightAttribute cAttribute = 
						(myAttribute as System.Reflection.AssemblyCopyrightAttribute);
					copyright = cAttribute.Copyright;
				}
			}
			return (new LiteralControl("<div align='center' class='copyright'><strong>Simple CMS</strong> Version " 
				+ version + " "+ copyright 
				+ "</div>"));
		}

		/// <summary>
		/// A submit button posts its name only when it is the one clicked, so the presence of
		/// "cancel" in the form tells Cancel apart from Save and Save and View. This runs before
		/// base.Render, so an error message set by SaveButton_Click appears in this same response.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			if (IsPostBack) 
			{
				if (Request.Form.GetValues("cancel") != null)
					Response.Redirect(CmsConfig.AdminPage);
				else SaveButton_Click();
			}
			// Wraps the head and body controls in the html element.
			writer.RenderBeginTag(HtmlTextWriterTag.Html);
			base.Render(writer);
			writer.RenderEndTag();
		}

		/// <summary>
		/// Reads the raw posted values by control ID, not through the control properties.
		/// </summary>
		protected void SaveButton_Click()
		{
			
			// Get user entered data
			string contentText = Request.Form["ContentBox"];
			string url = Request.Form["UrlBox"];
			string pageTitle = Request.Form["TitleBox"];
			string description = Request.Form["Description"];
			string keywords = Request.Form["Keywords"];
			string masterPage = Request.Form["MasterPage"];
			bool enabled;
			// A checkbox posts a value only when it is checked, so a missing key means the page is
			// disabled.
			if (Request.Form["Enabled"] != null)enabled = true; else enabled = false;

			int id = 0;
			// An id of 0 marks a new page and is the value that ValidateForm receives for an
			// insert.
			if (Request.QueryString[Resources.PageIdQueryString] != null)
			{
				id = Convert.ToInt32(Request.QueryString[Resources.PageIdQueryString]);
			}
            
			// Find out if this is an update or an insert
			CmsPage myPage;
			
			if (Request.QueryString[Resources.PageIdQueryString] != null)
			{
				myPage = new CmsPage(id);
			}
			else
			{
				myPage = new CmsPage();
			}

			myPage.Url = url;
			myPage.Title = pageTitle;
			// Only the url and title are set before validation; the remaining fields are copied
			// only after the input passes.
			string error = ValidateForm(myPage, id);
			if (!string.IsNullOrEmpty(error))
			{
				_errorMessage.Visible = true;
				_errorMessage.Text = error;
			}
			else
			{
				// fill in the rest of the fields
				myPage.Description = description;
				myPage.Keywords = keywords;
				myPage.ContentText = contentText;
				myPage.Enabled = enabled;
				myPage.MasterPage = masterPage;

				// Do the update or insert
				myPage.Save(this);

				// redirect back to the admin page
				if (Request.Form["saveview"] != null)
				{
					// Save and View sends the browser to the url it just saved; the plain Save
					// button returns to the admin list.
					Response.Redirect(Request.Form["UrlBox"], true);
				}
				else
				{
					Response.Redirect(CmsConfig.AdminPage, true);
				}
			}
		}


		/// <summary>
		/// Collects every failed check as an HTML line ending in &lt;br /&gt;; an empty result
		/// means the input is valid.
		/// </summary>
		protected string ValidateForm(CmsPage myPage, int id)
		{
			string error = string.Empty;
			// Requires a "~/" prefix, a first character that is a letter, digit or underscore, no
			// dots before the extension, and a single extension. For example, "~/default.cmsx"
			// passes, while "default.cmsx", "~/docs/page" and "~/a.b.cmsx" fail.
			if (!System.Text.RegularExpressions.Regex.IsMatch(myPage.Url, "^~/[0-9a-zA-Z_][0-9a-zA-Z/_-]*\\.[0-9a-zA-Z_-]+$"))
			{
				error += "Error: The Url field is required and must contain '~/' (ex: ~/default.cmsx).<br />"; 
			}

			if (string.IsNullOrEmpty(myPage.Title))
			{
				error += "Error: A title must be specified.<br />";
			}
			
			// check to see if URL already exists
			CmsPage existingPage = new CmsPage(myPage.Url);
			// When editing, a page found under this url with a different id is another page, so
			// the url counts as a duplicate. A match with the same id is the page itself.
			if (id > 0)
			{	
				if (existingPage != null && id != existingPage.ID ) 
				{
					// The == comparison is exact and case-sensitive.
					if (myPage.Url == existingPage.Url) 
						error += "Error: This Url already exists in the system.<br />";
				}
			}
			else
			{
				// For an insert, any stored page with the same url counts as a duplicate.
				if (existingPage != null)
				{
					if (myPage.Url == existingPage.Url) 
						error += "Error: This Url already exists in the system.<br />";
				}
			}
			
			// Check to see if the file exists on the server
			try
			{
				// Rejects a url that maps to an existing file in the site. An exception from
				// MapPath or File.Exists is swallowed, so this check then adds no error.
				string physicalFile = Server.MapPath(myPage.Url);
				if (System.IO.File.Exists(physicalFile))
				{
					error += "Error: A File with this name exists on the host server.<br />";
				}
			}
			catch{}

			return error;
		}
		#endregion
	}
}
