namespace TorneVex.SimpleCms
{
    // a custom ITemplate class so we can add our content during page load
    public class CmsContent : System.Web.UI.ITemplate
    {
        // hold the actual content
        private string _content = "";
        public CmsContent(string content)
        {
            _content = content;
        }
     
        void System.Web.UI.ITemplate.InstantiateIn(System.Web.UI.Control container)
        {
            // The text goes out verbatim, without encoding, so stored content may carry markup.
            container.Controls.Add(new System.Web.UI.LiteralControl(_content));
        }
    }
}
