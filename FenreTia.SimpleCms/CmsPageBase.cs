/*
 * Serves as a base Page that loads the CMS settings section for its subclasses and offers helpers
 * for writing a page shell by hand. RenderBeginning opens html, writes a head with an encoded
 * title and description and keywords meta tags, and leaves body open. RenderEnd closes body and
 * then html, so the two must be called as a pair.
 */
using System;
using System.Web.UI;
using System.Configuration;
using System.Web;
using TorneVex.SimpleCms;

namespace FenreTia.SimpleCms
{
	class CmsPageBase : System.Web.UI.Page
	{
		/// <summary>
		/// Read from the configuration section named by Resources.ConfigSection, and null when that
		/// section is absent.
		/// </summary>
		protected CmsSettings CmsConfig = (CmsSettings)ConfigurationManager.GetSection(Resources.ConfigSection);
		#region Constructor
		public CmsPageBase()
		{
		}
		#endregion

		#region On OnLoad
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
		}
		#endregion
		
		#region Writing Methods
		protected void RenderBeginning(HtmlTextWriter writer, string title, 
			string description, string keywords)
		{
			writer.RenderBeginTag(HtmlTextWriterTag.Html);

			writer.RenderBeginTag(HtmlTextWriterTag.Head);
			
			//title
			writer.RenderBeginTag(HtmlTextWriterTag.Title);
			Server.HtmlEncode(title, writer);
			writer.RenderEndTag();
			writer.WriteLine();
			
			//description
			writer.WriteBeginTag("meta");
			writer.WriteAttribute("name", "Description");
			writer.WriteAttribute("content", description, true);
			writer.WriteLine(" />");
			
			//keywords
			writer.WriteBeginTag("meta");
			writer.WriteAttribute("name", "Keywords");
			writer.WriteAttribute("content", keywords, true);
			writer.WriteLine(" />");

			writer.RenderEndTag();
			writer.WriteLine();

			writer.RenderBeginTag(HtmlTextWriterTag.Body);		
		}

		protected void RenderEnd(HtmlTextWriter writer)
		{
			writer.RenderEndTag();
			writer.WriteLine();

			writer.RenderEndTag();
			writer.WriteLine();
		}

		protected override void Render(HtmlTextWriter writer)
		{
			base.Render(writer);
		}
		#endregion
	}
}
