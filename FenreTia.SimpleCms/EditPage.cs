/*
 * Builds a page editor entirely in code. During PreInit it creates the head, form, text boxes,
 * AJAX Control Toolkit extenders and a CKEditor content area, fills them from the stored page
 * named by the page-id query string, lays them out in a four-row table and attaches everything to
 * the page. Control IDs matter twice: the extenders find their targets by them, and
 * SaveButton_Click reads posted values back from Request.Form by matching names rather than from
 * the controls. Postbacks are handled in Render, where cancel redirects to the admin page and
 * anything else validates, saves a CmsPage and redirects.
 */
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Resources;
using System.Web;
using AjaxControlToolkit;

namespace FenreTia.SimpleCms
{
	class EditPage : CmsPageBase
	{
		#region Fields
		private HtmlHead	  _head;
		private HtmlGenericControl _body;
		private HtmlForm     _form;
		private ScriptManager _scriptManager;
		private HoverMenuExtender _hoverExtender;
		private TextBoxWatermarkExtender _urlWaterExtender;
		private TextBoxWatermarkExtender _titleWaterExtender;
		private Panel		  _header;
		private HtmlTable     _table;
		private Label         _errorMessage;
		private TextBox       _titleBox;
		private TextBox       _urlBox;
		private Image         _urlToolTipImage;
		private Panel         _urlToolTip;
		private TextBox       _description;
		private TextBox       _keywords;
		/// <summary>
		/// Raw content for the CKEditor textarea. PopulateControlsWithCmsPageData sets it and
		/// PopulatePageContentCell embeds it, so the first must run before the second.
		/// </summary>
		private string        _textBoxText;
		private FreeTextBoxControls.FreeTextBox _contentBox;
		private CheckBox      _enabledBox;
		private TextBox		  _masterPage;
		private Button        _save;
		private Button        _saveView;
		private Button        _cancel;
		#endregion
		
		#region Methods
		/// <summary>
		/// Add order is render order: the ScriptManager is added before the toolkit extenders that
		/// depend on it, and the extenders come after the controls they target. Head and body go
		/// directly under the page, so the form renders inside the body.
		/// </summary>
		protected void AddControlsToFormAndPage()
		{
			//scriptmanager
			_form.Controls.Add(_scriptManager);
			//error box
			_form.Controls.Add(_errorMessage);
			//header
			_form.Controls.Add(_header);
			//table
			_form.Controls.Add(_table);
			//footer
			_form.Controls.Add(GetVersionInfo());
			//url tooltip
			_form.Controls.Add(_urlToolTip);
			_form.Controls.Add(_hoverExtender);
			_form.Controls.Add(_urlWaterExtender);
			_form.Controls.Add(_titleWaterExtender);
			
			//add to page
			_body.Controls.Add(_form);
			this.Controls.Add(_head);
			this.Controls.Add(_body);
		}

		/// <summary>
		/// Loads CKEditor from the site root for the CKEDITOR.replace call written in
		/// PopulatePageContentCell. It needs _head to exist already, so CreateControls runs first.
		/// </summary>
		protected void AddReferenceForCkEditorJavaScript()
		{
			HtmlGenericControl jsInclude = new HtmlGenericControl("script");
			jsInclude.Attributes["type"] = "text/javascript";
			jsInclude.Attributes["src"] = "/ckeditor/ckeditor.js";
			_head.Controls.Add(jsInclude);
		}

		protected void AddStyleSheet()
		{
			HtmlLink csslink = new HtmlLink();
			// The stylesheet is an embedded resource served through a WebResource URL tied to this
			// type's assembly.
			csslink.Href = ClientScript.GetWebResourceUrl(this.GetType(), 
				"FenreTia.SimpleCms.styles.css");
			csslink.Attributes.Add("rel", "stylesheet");
			csslink.Attributes.Add("type", "text/css");
			_head.Controls.Add(csslink);
		}

		protected void CreateControls() 
		{
			_head = new HtmlHead();
			_head.Title = "Simple CMS Edit";

			_body = new HtmlGenericControl("body");

			_form 		= new HtmlForm();
			_form.ID 	= "frm";
			_form.Method = "post";
			_form.Attributes.Add("onsubmit", "return ValidateForm()");

			_scriptManager = new ScriptManager();
			_scriptManager.EnablePartialRendering = true;
			_scriptManager.ID = "sm1";

			// PopupControlID and TargetControlID must match the IDs given to _urlToolTip and
			// _urlToolTipImage below, or the hover tip finds nothing to attach to.
			_hoverExtender = new HoverMenuExtender();
			_hoverExtender.ID = "he1";
			_hoverExtender.PopupControlID = "urlpop";
			_hoverExtender.TargetControlID = "urlhover";
			_hoverExtender.PopupPosition = HoverMenuPopupPosition.Bottom;
			_hoverExtender.PopDelay = 50;
			
			// These extenders target the text boxes by the IDs TitleBox and UrlBox set further
			// down.
			_titleWaterExtender = PopulateWatermarkExtender("twe");
			_urlWaterExtender = PopulateWatermarkExtender("uwe");
			
			//header
			CreateHeader();

			_table = new HtmlTable();
			_table.Border = 0;
			_table.Style.Add("width", "100%");

			_errorMessage = new Label();
			_errorMessage.ID = "ErrorMessage";
			_errorMessage.Visible = false;

			_urlToolTipImage = new Image();
			_urlToolTipImage.ID = "urlhover";
			_urlToolTipImage.ImageUrl = ClientScript.GetWebResourceUrl(this.GetType(), 
				"FenreTia.SimpleCms.Images.info.gif");
			_urlToolTipImage.AlternateText = "[Helpful Tips]";
			_urlToolTipImage.Style.Add("float","right");
			_urlToolTipImage.Style.Add("margin-right", "5px");
			
			_urlToolTip = new Panel();
			_urlToolTip.ID = "urlpop";
			_urlToolTip.Width = new Unit("45%");
			_urlToolTip.CssClass = "tip";
			_urlToolTip.Controls.Add(new LiteralControl("Please enter the absolute path and name of your page here. If editing a page, changing this path will move your page to the new path."));
			// Hidden at first; the hover extender shows it below the info image while the pointer
			// is over that image.
			_urlToolTip.Style.Add("visibility", "hidden");
			_urlToolTip.Style.Add("display", "none");
			
			_contentBox = new FreeTextBoxControls.FreeTextBox();
			_contentBox.ID = "ContentBox";
			_contentBox.EnableHtmlMode = true;
			_contentBox.Width = new Unit("100%");
			
			_enabledBox = new CheckBox();
			_enabledBox.Text = "Enabled";
			_enabledBox.ID = "Enabled";
			// New pages start enabled, and PopulateControlsWithCmsPageData overwrites this with
			// the stored flag when a page id is given.
			_enabledBox.Checked = true;
			
			// The master page box is prefilled from configuration and replaced by the stored value
			// when an existing page is edited.
			_masterPage = PopulateMasterPageTextBox("MasterPage");
			_keywords = PopulateKeywordTextBox("Keywords");
			_description = PopulateDescriptionTextBox("description");
			_titleBox = PopulateTitleTextBox("TitleBox");
			_urlBox = PopulateUrlTextBox("UrlBox");

			// The IDs cancel and saveview double as form keys: Render checks for cancel and
			// SaveButton_Click checks for saveview to pick the redirect.
			_cancel = PopulateButton("cancel","Cancel");
			_save = PopulateButton("save","Save");
			_saveView = PopulateButton("saveview", "Save and View");
		}

		protected void CreateHeader() 
		{
			_header = new Panel();
			_header.CssClass = "header";
			_header.Style.Add("background", "#910000 url('"+ 
				ClientScript.GetWebResourceUrl(this.GetType(), 
				"FenreTia.SimpleCms.Images.header-bkgd.gif") + "') bottom");

			Panel headerTitle = new Panel();
			headerTitle.CssClass = "headerTitle";
			headerTitle.Controls.Add(new LiteralControl("Simple CMS v"+
				Assembly.GetExecutingAssembly().GetName().Version.ToString()));
			
			Panel headerButton = new Panel();
			headerButton.CssClass = "newPage";
			headerButton.Style.Add("background", "url('"+ 
				ClientScript.GetWebResourceUrl(this.GetType(), 
				"FenreTia.SimpleCms.Images.newdoc.gif") + "') no-repeat");
			HyperLink headerLink = new HyperLink();
			headerLink.Text = "Create New Page";
			// This link carries no page id, so a save from it takes the insert path.
			headerLink.NavigateUrl = CmsConfig.EditPage;
			headerButton.Controls.Add(headerLink);

			_header.Controls.Add(headerTitle);
			_header.Controls.Add(headerButton);
		}

		protected LiteralControl GetVersionInfo()
		{
			//Footer info
			string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			//Get copyright if there is one defined.
			string copyMessage = string.Empty;
			object[] atts = Assembly.GetExecutingAssembly().GetCustomAttributes(false);
			foreach (object att in atts)
			{
				if (att.GetType() == typeof(System.Reflection.AssemblyCopyrightAttribute))
				{
					AssemblyCopyrightAttribute copy = att as AssemblyCopyrightAttribute;
					copyMessage = copy.Copyright;
				}
			}
			return new LiteralControl("<div align='center' class='copyright'>" +
				"<strong>Simple CMS</strong> Version " + version + " " +
				copyMessage + 
				"</div>");
		}
		/// <summary>
		/// Each row is added before the cell methods index it by position. Within a row, cells must
		/// be added in this order, because each method assumes the index of the cell it appends.
		/// Row 0 spans three columns (title ColSpan 2 plus the path cell), matching the content
		/// cell's ColSpan 3.
		/// </summary>
		protected void PopulateHtmlTable()
		{
			//Title and Path Row 1
			_table.Rows.Add(new HtmlTableRow());
			PopulatePageTitleCell();
			PopulatePagePathCell();

			//Description and Keywords Row 2
			_table.Rows.Add(new HtmlTableRow());
			PopulateDescriptionCell();
			PopulateKeywordCell();

			//Page Content Row 3
			_table.Rows.Add(new HtmlTableRow());
			PopulatePageContentCell();
			
			//Page Enabled Row 4
			_table.Rows.Add(new HtmlTableRow());
			PopulateEnabledCell();

			//Master Page Row 4
			PopulateMasterPageCell();
			// The master page and save buttons join the enabled cell in row 3 as cells 1 and 2.
			// PopulateSaveControlsCell indexes Cells[2], so it must come after both.
			PopulateSaveControlsCell();

		}
		protected void PopulatePageTitleCell() 
		{
			_table.Rows[0].Cells.Add(new HtmlTableCell());
			_table.Rows[0].Cells[0].Controls.
				Add(new LiteralControl("<h6>Page Title</h6>"));

			_table.Rows[0].Cells[0].ColSpan = 2;
			_table.Rows[0].Cells[0].Controls.Add(_titleBox);
			_table.Rows[0].Cells[0].Width = "50%";
			_table.Rows[0].Cells[0].VAlign = "top";
		}
		protected void PopulatePagePathCell() 
		{
			_table.Rows[0].Cells.Add(new HtmlTableCell());
			_table.Rows[0].Cells[1].Controls.
				Add(new LiteralControl("<h6>Page Path/Name</h6>"));
			_table.Rows[0].Cells[1].Controls.Add(_urlToolTipImage);
			_table.Rows[0].Cells[1].Controls.Add(_urlBox);
			_table.Rows[0].Cells[1].Width = "50%";
			_table.Rows[0].Cells[1].VAlign = "top";

		}
		protected void PopulateDescriptionCell()
		{
			_table.Rows[1].Cells.Add(new HtmlTableCell());
			_table.Rows[1].Cells[0].Controls.
				Add(new LiteralControl("<h6>Description</h6>"));
			_table.Rows[1].Cells[0].ColSpan = 2;
			_table.Rows[1].Cells[0].Controls.Add(_description);
			_table.Rows[1].Cells[0].Width = "50%";
			_table.Rows[1].Cells[0].VAlign = "top";

		}
		protected void PopulateKeywordCell()
		{
			_table.Rows[1].Cells.Add(new HtmlTableCell());
			_table.Rows[1].Cells[1].Controls.
				Add(new LiteralControl("<h6>Keywords</h6>"));
			_table.Rows[1].Cells[1].Controls.Add(_keywords);
			_table.Rows[1].Cells[1].Width = "50%";
			_table.Rows[1].Cells[1].VAlign = "top";

		}
		protected void PopulatePageContentCell()
		{
			_table.Rows[2].Cells.Add(new HtmlTableCell());
			_table.Rows[2].Cells[0].ColSpan = 3;
			_table.Rows[2].Cells[0].Controls.Add(
				new LiteralControl("<h6>Page Content</h6>"));
			
			// The content is HTML-encoded so any markup in it stays text inside the textarea, and
			// the browser reads it back as the textarea's value. The value posts under the name
			// ContentBox, which SaveButton_Click reads.
			_table.Rows[2].Cells[0].Controls.Add(
			    new LiteralControl("<textarea runat=\"server\" " +
			    "id=\"ContentBox\" name=\"ContentBox\">" + 
				HttpUtility.HtmlEncode(_textBoxText) + "</textarea>"));
		
			HtmlGenericControl jsInclude = new HtmlGenericControl("script");
			jsInclude.Attributes["type"] = "text/javascript";
			// This script is written after the textarea, so the element exists by the time
			// CKEditor replaces it.
			jsInclude.InnerHtml = "CKEDITOR.replace('ContentBox');";
			_table.Rows[2].Cells[0].Controls.Add(jsInclude);
		}

		protected void PopulateEnabledCell() 
		{
		    _table.Rows[3].Cells.Add(new HtmlTableCell());
		    _table.Rows[3].Cells[0].Controls.Add(
		        new LiteralControl("<img src='"+
		        ClientScript.GetWebResourceUrl(this.GetType(),
		        "FenreTia.SimpleCms.Images.enabled.gif") +
		        "' alt='Enabled'>"));

		    _table.Rows[3].Cells[0].Controls.Add(_enabledBox);
		    
		}

		protected void PopulateMasterPageCell() 
		{
		    _table.Rows[3].Cells.Add(new HtmlTableCell());
		    _table.Rows[3].Cells[1].Controls.Add(
		        new LiteralControl("<h6>MasterPage</h6>"));
		        
		    _table.Rows[3].Cells[1].Controls.Add(_masterPage);
		    
		}

		protected void PopulateSaveControlsCell() 
		{
			_table.Rows[3].Cells.Add(new HtmlTableCell());
		    _table.Rows[3].Cells[2].Controls.Add(_cancel);
			_table.Rows[3].Cells[2].Controls.Add(_save);
			_table.Rows[3].Cells[2].Controls.Add(_saveView);
		    
		}
		
		protected Button PopulateButton(string buttonId, string buttonText)
		{
			Button button = new Button();
			button.ID = buttonId;
			button.Text = buttonText;
			return button;
		}
		
		protected TextBoxWatermarkExtender PopulateWatermarkExtender(string watermId)
		{
			TextBoxWatermarkExtender wExt = new TextBoxWatermarkExtender();
			wExt.ID = watermId;
			wExt.WatermarkCssClass = "watermarked";
						
			// Only twe selects the title box; any other id, not just uwe, gets the URL watermark
			// and target.
			if (watermId == "twe")
			{			
				wExt.TargetControlID = "TitleBox";
				wExt.WatermarkText = "Enter a Title Here";
			}
			else //must be uwe=URL
			{
				wExt.WatermarkText = "Enter a Page Name Here (start with ~/)";
				wExt.TargetControlID = "UrlBox";
			}

			return wExt;
		}
		
		protected TextBox PopulateDescriptionTextBox(string textBoxId)
		{
			TextBox textBox = new TextBox();
		    textBox.TextMode = TextBoxMode.MultiLine; 
			textBox.Columns = 40;
			textBox.Rows = 5;
			textBox.ID = textBoxId;
			textBox.CssClass = "inputFields";
			textBox.MaxLength = 500;
			
			return textBox;
		}
		
		protected TextBox PopulateKeywordTextBox(string textBoxId)
		{
			TextBox textBox = new TextBox();
		    textBox.TextMode = TextBoxMode.MultiLine; 
			textBox.Columns = 40;
			textBox.Rows = 5;	
			textBox.ID = textBoxId;
			textBox.CssClass = "inputFields";
			textBox.MaxLength = 500;
					
			return textBox;
		}
		
		protected TextBox PopulateMasterPageTextBox(string textBoxId)
		{
			TextBox textBox = new TextBox();
			textBox.ID = textBoxId;
			textBox.CssClass = "inputFields";
			textBox.Text = CmsConfig.MasterPage;
			textBox.MaxLength = 200;
			return textBox;
		}
		
		protected TextBox PopulateTitleTextBox(string textBoxId)
		{
			TextBox textBox = new TextBox();
			textBox.ID = textBoxId;
			textBox.CssClass = "inputFields";
			textBox.MaxLength = 200;
			return textBox;
		}
		
		protected TextBox PopulateUrlTextBox(string textBoxId)
		{
			TextBox textBox = new TextBox();
			textBox.ID = textBoxId;
			textBox.CssClass = "inputFields";
			textBox.MaxLength = 200;
			return textBox;
		}
		
		#endregion
		
		#region OnPreInit

		protected override void OnPreInit(EventArgs e)
		{
			// Without the config section, no controls are built and base.OnPreInit is not reached.
			if (CmsConfig == null) return;
			
			this.AppRelativeVirtualPath = CmsConfig.EditPage;

			// Create Controls
			CreateControls();
			AddStyleSheet();
			AddReferenceForCkEditorJavaScript();
			// Data is loaded before the table is built because the content cell embeds
			// _textBoxText when it is created.
			PopulateControlsWithCmsPageData();
			PopulateHtmlTable();
			AddControlsToFormAndPage();
            
			base.OnPreInit(e);
		}
		
		
		#endregion
		#region Data
		protected void PopulateControlsWithCmsPageData()
		{
			if (Request.QueryString[Resources.PageIdQueryString] != null)
			{
				// A non-numeric id throws here. An id with no stored row leaves the CmsPage fields
				// at their defaults, since its constructor fills them only when a row is found.
				int pageId = Convert.ToInt32(Request.QueryString[Resources.PageIdQueryString]);
				CmsPage myPage = new CmsPage(pageId);
				if (myPage != null)
				{
					_urlBox.Text = myPage.Url;
					_titleBox.Text = myPage.Title;
					_description.Text = myPage.Description;
					_keywords.Text = myPage.Keywords;
					_textBoxText = myPage.ContentText;
					_enabledBox.Checked = myPage.Enabled;
					_masterPage.Text = myPage.MasterPage;
				}
			}	
			// a posted form shows the content typed into it again, as when a save fails validation
			if (IsPostBack)
				_textBoxText = Request.Form["ContentBox"];
		}
		
		/// <summary>
		/// Runs from Render on every postback that is not a cancel.
		/// </summary>
		protected void SaveButton_Click()
		{
		
			string contentText = Request.Form["ContentBox"];
			string url = Request.Form["UrlBox"];
			string title = Request.Form["TitleBox"];
			string description = Request.Form["Description"];
			string keywords = Request.Form["Keywords"];
			string masterPage = Request.Form["MasterPage"];
			bool enabled;
			// A checkbox posts its name only when checked, so a missing key means the page is
			// disabled.
			if (Request.Form["Enabled"] != null)
				enabled = true;
			else
				enabled = false;


			int id = 0;
			if (Request.QueryString[Resources.PageIdQueryString] != null)
			{
				 id = Convert.ToInt32(Request.QueryString[Resources.PageIdQueryString]);
			}

			//if we are editing an existing page then let's get the object from the db
			//otherwise create a new one and populate it
			CmsPage myPage;
			// Editing loads the stored page so its Id carries into Save, which updates when Id is
			// above 0 and inserts otherwise.
			if (Request.QueryString[Resources.PageIdQueryString] != null)
			{
				myPage = new CmsPage(id);
			}
			else
			{
				myPage = new CmsPage();
			}
			
            //set them on the object to check for the dupe page in the db
			myPage.Url = url;
			myPage.Title = title;
			
			// id stays 0 without the query string, so a new page validates with id 0.
			string errors = ValidateForm(myPage, id);
			
			// On errors nothing is saved. Because this runs during Render before base.Render, the
			// label change still appears in this response.
			if (!String.IsNullOrEmpty(errors))
			{
				_errorMessage.Visible = true;
				_errorMessage.Text = errors;
			}
			else
			{	
				myPage.Description = description;
				myPage.Keywords = keywords;
				myPage.ContentText = contentText;
				myPage.Enabled = enabled;
				myPage.MasterPage = masterPage;

				myPage.Save(this);
				// saveview is present only when that button was clicked. The redirect goes to the
				// app-relative Url typed in, and true ends the response.
				if (Request.Form["saveview"] != null)
				{
                	Response.Redirect(Request.Form["UrlBox"], true);
				}
				else
				{
					Response.Redirect(CmsConfig.AdminPage, true);
				}
			}
		}

		/// <summary>
		/// Every failed check appends an HTML line instead of stopping at the first, so an empty
		/// string means the form is valid.
		/// </summary>
		protected string ValidateForm(CmsPage myPage, int id)
		{
		    // The Url must start with ~/, then a letter, digit or underscore, then letters,
		    // digits, slash, underscore or hyphen, and end with a dot and an extension.
		    // ~/about/team.cmsx passes; ~/about team.cmsx and ~/.cmsx fail.
		    string errorString = String.Empty;
		    
			//check the format of the url
			if (!Regex.IsMatch(myPage.Url, @"^~/[0-9a-zA-Z_][0-9a-zA-Z/_-]*\.[0-9a-zA-Z_-]+$"))
			{
				errorString += "Error: The Url field is required and must " +
				  "contain '~/' (ex: ~/default.cmsx).<br />";
			}
			if (String.IsNullOrEmpty(myPage.Title))
			{
			    errorString += "Error: A title must be specified.<br />";
			}

			//check the data store for an item with the same url
			CmsPage existingPage = new CmsPage(myPage.Url);
			// Editing page 5 with a Url stored for page 7 is a duplicate, while page 5's own Url
			// is not. A Url with no stored page yields an empty CmsPage whose Url is null, so the
			// comparison fails and no error is added.
			if (id > 0)
			{
				if (existingPage != null && id != existingPage.Id)
				{
					if (myPage.Url == existingPage.Url)
					{
					 errorString += "Error: This Url already exists in the system.<br />";
					}
				}
			}
			else
			{ 
				// A new page clashes with any stored page that has the same Url.
				if (existingPage != null)
				{
					if (myPage.Url == existingPage.Url)
					{
					 errorString += "Error: This Url already exists in the system.<br />";
					}
				}
			}

			//map the url to the file system and check for a file with
			//the same name
			try
			{
				// A Url that maps to an existing file on disk is rejected. Any exception from
				// mapping or checking the path is swallowed, so such a Url adds no error here.
				string fileNameCheck = Server.MapPath(myPage.Url);
				if (System.IO.File.Exists(fileNameCheck))
					errorString += "Error: A File with this name exists on the host server.<br />";
			}
			catch
			{
			}
			return errorString;

		}
		
		protected override void Render(HtmlTextWriter writer)
		{
		    if (IsPostBack)
		    {
                // The cancel button posts its name only when clicked. Response.Redirect with one
                // argument ends the response, so the save path is not reached.
                if (Request.Form.GetValues("cancel") != null)
                {
                    Response.Redirect(CmsConfig.AdminPage);
                }
                else
                {
                    SaveButton_Click();
                }
		    }
			
			// Wraps the base output in an html element written here.
			writer.RenderBeginTag(HtmlTextWriterTag.Html);
            
			base.Render(writer);

			writer.RenderEndTag();
		}
		#endregion
	}
}
