// Stand-in for the FreeTextBox rich text editor (not served by a package registry): a plain text area,
// posted under the control's UniqueID, holding Text.
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace FreeTextBoxControls
{
	public class FreeTextBox : WebControl
	{
		public FreeTextBox() : base(HtmlTextWriterTag.Textarea)
		{
		}

		public string Text { get; set; }
		public bool EnableHtmlMode { get; set; }

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
			base.AddAttributesToRender(writer);
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			writer.Write(HttpUtility.HtmlEncode(Text));
		}
	}
}
