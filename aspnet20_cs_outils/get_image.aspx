<%@ Page Language="C#" %>
<%@ Import Namespace="System.Drawing" %>
<%@ Import Namespace="System.Drawing.Imaging" %>
<%@ Import Namespace="System.IO" %>
<script runat="server">
	// Page à placer à côté des pages qui utilisent ChartControl : sert en PNG l'image que
	// ChartControl a mise en cache sous le nom passé dans "name" (404 si elle n'y est plus).
	protected void Page_Load(object sender, EventArgs e)
	{
		string name = Request.QueryString["name"];
		Bitmap image = (name != null) ? Cache[name] as Bitmap : null;

		Response.Clear();
		if (image == null)
			Response.StatusCode = 404;
		else
		{
			MemoryStream png = new MemoryStream();
			image.Save(png, ImageFormat.Png);
			Response.ContentType = "image/png";
			png.WriteTo(Response.OutputStream);
		}
		Response.End();
	}
</script>
