// Stand-in for the AjaxControlToolkit extenders that the edit pages use (the toolkit is not served by a
// package registry): a hover menu and a text box watermark, each done with a few lines of plain script.
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AjaxControlToolkit
{
	public enum HoverMenuPopupPosition
	{
		Bottom
	}

	/// <summary>
	/// Shows the popup control below the target control while the pointer is over either of them, and
	/// hides it PopDelay milliseconds after the pointer leaves.
	/// </summary>
	public class HoverMenuExtender : Control
	{
		public string TargetControlID { get; set; }
		public string PopupControlID { get; set; }
		public HoverMenuPopupPosition PopupPosition { get; set; }
		public int PopDelay { get; set; }

		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<script type=\"text/javascript\">(function(){var t=document.getElementById('"
				+ NamingContainer.FindControl(TargetControlID).ClientID + "'),p=document.getElementById('"
				+ NamingContainer.FindControl(PopupControlID).ClientID + "'),h;"
				+ "t.onmouseover=p.onmouseover=function(){clearTimeout(h);var r=t.getBoundingClientRect();"
				+ "p.style.position='absolute';p.style.left=(r.left+window.scrollX)+'px';p.style.top=(r.bottom+window.scrollY)+'px';"
				+ "p.style.visibility='visible';p.style.display='block';};"
				+ "t.onmouseout=p.onmouseout=function(){h=setTimeout(function(){p.style.visibility='hidden';p.style.display='none';},"
				+ PopDelay + ");};})();</script>");
		}
	}

	/// <summary>
	/// Shows WatermarkText in the target text box while it is empty; the text is never posted.
	/// </summary>
	public class TextBoxWatermarkExtender : Control
	{
		public string TargetControlID { get; set; }
		public string WatermarkText { get; set; }
		public string WatermarkCssClass { get; set; }

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			((WebControl)NamingContainer.FindControl(TargetControlID)).Attributes["placeholder"] = WatermarkText;
		}
	}
}
