<%@ Application Language="C#" %>
<script runat="server">
	// IIS answers an HttpException thrown by a page with that exception's status code, such as the CMS's
	// 404 for a page it can't load; Mono wraps it in HttpUnhandledException and answers 500.
	void Application_Error(object sender, EventArgs e)
	{
		HttpException error = Server.GetLastError().InnerException as HttpException;
		if (Server.GetLastError() is HttpUnhandledException && error != null && error.GetHttpCode() != 500)
		{
			Server.ClearError();
			Response.StatusCode = error.GetHttpCode();
			Response.Write(HttpUtility.HtmlEncode(error.Message));
		}
	}
</script>
