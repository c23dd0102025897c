<%@ Page Language="C#" %>
<%@ Register TagPrefix="cj" Namespace="ComposantsJavaScript" Assembly="ComposantsJavaScript" %>
<%@ Register TagPrefix="outils" Namespace="aspnet20_cs_outils" Assembly="aspnet20_cs_outils" %>
<%@ Import Namespace="System.Data" %>
<script runat="server">
	void Page_Init(object sender, EventArgs e)
	{
		ColoredPad1.OnValueChanged += ColoredPad1_ValueChanged;
		PictureBrowser1.OnNext += PictureBrowser1_Next;
		PictureBrowser1.OnPrevious += PictureBrowser1_Previous;
	}

	void Page_Load(object sender, EventArgs e)
	{
		if (!IsPostBack)
		{
			ChartControl1.Values = new double[] { 12, 47, 30, 21 };
			ChartControl1.Names = new string[] { "Nord", "Sud", "Est", "Ouest" };
			NumericTextBox1.DisplayNegativeInRed = true;
		}
		Lier();
	}

	// Table des images : colonnes name et src (images SVG en ligne).
	void Lier()
	{
		DataTable images = new DataTable();
		images.Columns.Add("name");
		images.Columns.Add("src");
		foreach (string couleur in new string[] { "red", "green", "blue" })
			images.Rows.Add(couleur, "data:image/svg+xml,<svg xmlns='http://www.w3.org/2000/svg' width='120' height='80'><rect width='120' height='80' fill='" + couleur + "'/></svg>");

		PictureBrowser1.DataSource = images;
		PictureBrowser1.DataBind();
		PictureBrowser2.DataSource = images;
		PictureBrowser2.DataBind();
	}

	void PictureBrowser1_Next(object sender, EventArgs e)
	{
		PictureBrowser1.CurrentPictureIndex++;
		Lier();
	}

	void PictureBrowser1_Previous(object sender, EventArgs e)
	{
		PictureBrowser1.CurrentPictureIndex--;
		Lier();
	}

	void ColoredPad1_ValueChanged(double new_value)
	{
		Valeur.Text = new_value.ToString();
	}
</script>
<html>
<head><meta charset="utf-8" /><title>Composants</title></head>
<body>
<form id="form1" runat="server">
	<cj:FakeControl ID="FakeControl1" runat="server" />
	<outils:ChartControl ID="ChartControl1" runat="server" ChartName="Ventes" PixelWidth="400" PixelHeight="200" />
	<p><outils:ColoredPad ID="ColoredPad1" runat="server" BaseColor="Red" Value="50" Step="10" DisplayValue="true" DisplayUpDown="true" Format="{0} %" />
	<asp:Label ID="Valeur" runat="server" /></p>
	<p><outils:NumericTextBox ID="NumericTextBox1" runat="server" AutoPostBack="true" /></p>
	<outils:PictureBrowser ID="PictureBrowser1" runat="server">
		<PictureTemplate><img src="<%# Container.Src %>" alt="<%# Container.Name %>" /> <%# Container.Name %></PictureTemplate>
	</outils:PictureBrowser>
	<outils:PictureBrowser ID="PictureBrowser2" runat="server" Mode="Miniature">
		<HeaderTemplate>Miniatures :</HeaderTemplate>
		<MiniTemplate><img src="<%# Container.Src %>" alt="<%# Container.Name %>" width="40" /></MiniTemplate>
		<FooterTemplate>Fin des miniatures</FooterTemplate>
	</outils:PictureBrowser>
</form>
</body>
</html>
