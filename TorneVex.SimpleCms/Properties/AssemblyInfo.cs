using System.Web.UI;

// The stylesheet and images that the admin and edit pages ask for, under the names each part uses.
[assembly: WebResource("TorneVex.SimpleCms.styles.css", "text/css")]
[assembly: WebResource("TorneVex.SimpleCms.Images.newdoc.gif", "image/gif")]
[assembly: WebResource("TorneVex.SimpleCms.Images.header-bkgd.gif", "image/gif")]
[assembly: WebResource("TorneVex.SimpleCms.Images.editgrid.gif", "image/gif")]
[assembly: WebResource("TorneVex.SimpleCms.Images.enabled.gif", "image/gif")]
[assembly: WebResource("TorneVex.SimpleCms.Images.disabled.gif", "image/gif")]
[assembly: WebResource("TorneVex.SimpleCms.Images.info.gif", "image/gif")]
[assembly: WebResource("FenreTia.SimpleCms.styles.css", "text/css")]
[assembly: WebResource("FenreTia.SimpleCms.Images.newdoc.gif", "image/gif")]
[assembly: WebResource("FenreTia.SimpleCms.Images.header-bkgd.gif", "image/gif")]
[assembly: WebResource("FenreTia.SimpleCms.Images.enabled.gif", "image/gif")]
[assembly: WebResource("FenreTia.SimpleCms.Images.info.gif", "image/gif")]
