using System;
using System.Web;
using System.Web.UI;
using System.Configuration;

namespace TorneVex.SimpleCms
{
    class CmsPageBase : Page
    {
        protected CmsSettings CmsConfig = (CmsSettings)ConfigurationManager.GetSection(Resources.ConfigSection);

        public CmsPageBase()
        {
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }
    
        /// <summary>
        /// Render the opening HTML elements. Called from the derived classes because we need to add different
        /// text to each page to create custom titles and such.
        /// </summary>
        /// <param name="writer">HtmlTextWriter provides the stream, this is called from the derived classes
        /// Render method and they pass their writer object to this method.</param>
        /// <param name="title">The title of the page to be displayed in the browser window.</param>
        /// <param name="description">Description of this page, stored in the database, meta content.</param>
        /// <param name="keywords">Keywords of this page, stored in the database, used for indexing by search engines.</param>
        protected void RenderBeginning(HtmlTextWriter writer, string title, string description, string keywords)
        {
            // opening html tag
            writer.RenderBeginTag(HtmlTextWriterTag.Html);
            
            // opening head tag
            writer.RenderBeginTag(HtmlTextWriterTag.Head);
            
            // opening title tag
            writer.RenderBeginTag(HtmlTextWriterTag.Title);
            Server.HtmlEncode(title, writer);
            writer.RenderEndTag();
            writer.WriteLine();

            // create meta description and keywords
            writer.WriteBeginTag("meta");
            writer.WriteAttribute("name", "Description");
            writer.WriteAttribute("content", description, true);
            writer.WriteLine(" />");
            writer.WriteBeginTag("meta");
            writer.WriteAttribute("name", "Keywords");
            writer.WriteAttribute("content", keywords, true);
            writer.WriteLine(" />");

            //closing head tag
            writer.RenderEndTag();
            writer.WriteLine();

            // opening body tag
            writer.RenderBeginTag(HtmlTextWriterTag.Body);   
        }

        /// <summary>
        /// Render the closing tags of the html page
        /// </summary>
        /// <param name="writer">HtmlTextWriter provides the stream, this is called from the derived classes
        /// Render method and they pass their writer object to this method.</param>
        protected void RenderEnd(HtmlTextWriter writer)
        {
            // close body tag, we should have html next on the stack
            writer.RenderEndTag();
            writer.WriteLine();
            // close html tag
            writer.RenderEndTag();
            writer.WriteLine();
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
        }
    }
}
