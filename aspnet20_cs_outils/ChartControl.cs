/*
 * Draws a 3D-style bar chart of Values into an in-memory bitmap at render time. It then stores the
 * bitmap in the application cache under a unique key for ten seconds and emits an img tag whose
 * src passes that key to get_image.aspx. Every property is kept in ViewState, so it survives
 * postbacks. Setting Values also recomputes and stores MaxValue, which RenderContents uses to
 * scale the bar heights and the vertical tick marks. Names is read in step with Values, one label
 * per bar.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web;
using System.Drawing;
using System.ComponentModel;

namespace aspnet20_cs_outils
{
	/// <summary>
	/// Contrôle permettant l'affichage d'un graphique
	/// </summary>
	/// 
	[ DefaultProperty("Text"), ToolboxData("<{0}:ChartControl runat=server></{0}:ChartControl>") ]
	public class ChartControl : WebControl
	{
		#region Propriétés

		/// <summary>
		/// Largeur en pixel du contrôle
		/// </summary>
		[DefaultValue("500")]
		public int PixelWidth
		{
			// Falls back to 500 when nothing was stored, matching the DefaultValue attribute.
			get 
			{
				if (ViewState["PixelWidth"] != null)
					return (int)ViewState["PixelWidth"];
				else
					return 500;
			}
			set { ViewState["PixelWidth"] = value ;}
		}

		/// <summary>
		/// Hauteur en pixel du contrôle
		/// </summary>
		[DefaultValue("200")]
		public int PixelHeight
		{
			get 
			{
				if (ViewState["PixelHeight"] != null)
					return (int)ViewState["PixelHeight"];
				else
					return 200;
			}
			set { ViewState["PixelHeight"] = value ;}
		}

		/// <summary>
		/// With no stored array the getter returns a one-element array holding 0, so the renderer
		/// still lays out one empty bar.
		/// </summary>
		public double[] Values
		{
			get { 
				if (ViewState["Values"] != null)
					return (double[])ViewState["Values"]; 
				else 
					return new double[1];
			}
			// Stores the array and scans it for its largest element, which becomes MaxValue. For
			// example, {3, 7, 5} gives MaxValue 7. The scan starts from the first element, so
			// all-negative input keeps the least negative value.
			set { 
				ViewState["Values"] = value;

				// Calcul de la valeur du maxim
				MaxValue = value[0];
				for (int v = 0; v < value.Length; v ++) 
				{
					if (value[v] > MaxValue)
						MaxValue = value[v];
				}
			}
		}

		/// <summary>
		/// RenderContents reads Names[i] for each bar i, so Names needs at least as many entries as
		/// Values. The default one-entry array covers the default one-value Values.
		/// </summary>
		public string[] Names
		{
			get { 
				if (ViewState["Names"] != null)
					return (string[])ViewState["Names"]; 
				else 
				{
					string[] v = new string[1];
					v[0] = "";
					return v;
				}
			}
			set { ViewState["Names"] = value; }
		}

		public string ChartName
		{
			get { 
				if (ViewState["ChartName"] != null)
					return (string)ViewState["ChartName"]; 
				else 
					return "";
			}
			set { ViewState["ChartName"] = value; }
		}

		/// <summary>
		/// Only the Values setter writes this. It defaults to 0 when Values was never set.
		/// </summary>
		protected double MaxValue
		{
			get 
			{
				if (ViewState["MaxValue"] != null)
					return (double)ViewState["MaxValue"];
				else
					return 0;
			}
			set { ViewState["MaxValue"] = value; }
		}
		#endregion

		#region méthodes protected et private
		protected override void RenderContents(HtmlTextWriter output)
		{
			Bitmap map_buffer = new Bitmap(PixelWidth, PixelHeight);
			Graphics map_graphics = Graphics.FromImage(map_buffer);

			// Fond blanc
			map_graphics.FillRectangle(Brushes.White, 0, 0, PixelWidth, PixelHeight); 


			// Calcul de l'espace occupé par le graphique
			double espace_horiz = PixelWidth * 0.05;
			// Margins are 5% of each dimension with a floor of 16 pixels. With 500x200, the
			// horizontal margin is 25 and the vertical margin of 10 is raised to 16.
			double espace_vert = PixelHeight * 0.05;

			if (espace_horiz < 16) espace_horiz = 16;
			if (espace_vert < 16) espace_vert = 16;

			double largeur = PixelWidth - 16;
			double max = MaxValue;
			// Widens the left margin to 8 pixels per character of the maximum's text, leaving room
			// for the tick labels. For example, a max of 12345 has 5 characters, giving 40 pixels.
			if (max.ToString().Length * 8 > espace_horiz) espace_horiz = max.ToString().Length * 8;
			int nb_values = Values.Length;

			// Pixels per value unit, dividing the height left between the two vertical margins by
			// MaxValue. With height 200, margin 16 and MaxValue 7, this gives 168 / 7 = 24 pixels
			// per unit.
			double ecart_virtual_vert = (PixelHeight - 2 * espace_vert) / MaxValue;

			// Each bar takes a third of its slot and the gap takes the rest. With largeur 484 and
			// 3 values, width is about 53.8 and the gap about 107.6, so each bar plus gap spans
			// 484 / 3.
			double width = largeur / (3 * nb_values);
			double ecart_horiz = (largeur - nb_values * width) / nb_values;

			// Axes
			// horiz.
			map_graphics.DrawLine(Pens.Black, new Point((int)espace_horiz, (int)(PixelHeight - espace_vert)),
											new Point((int)largeur, (int)(PixelHeight - espace_vert)));
			// vert.
			map_graphics.DrawLine(Pens.Black, new Point((int)espace_horiz, (int)(PixelHeight - espace_vert)),
											new Point((int)espace_horiz, 0));

			Font letter_font = new Font("Arial", 10f);

			// Repere vert
			double repere = Math.Ceiling(max * 0.1); 
			if (repere <= 0) repere = 1;
			// Ticks step by the ceiling of 10% of max, at least 1, and run up to 110% of max. A
			// max of 7 gives step 1 and ticks 0 through 7. A max of 250 gives step 25 and ticks 0
			// through 275.
			for(double repere_maxi = 0; repere_maxi <= max * 1.1; repere_maxi += repere)
			{
				map_graphics.DrawLine(Pens.Black, new Point((int)(espace_horiz - 3), (int)((PixelHeight - repere_maxi * ecart_virtual_vert - espace_vert))),
												new Point((int)(espace_horiz + 3), (int)((PixelHeight - repere_maxi * ecart_virtual_vert - espace_vert))));
				map_graphics.DrawString(repere_maxi.ToString(), letter_font, Brushes.Black, new Point(5, (int)(PixelHeight - repere_maxi * ecart_virtual_vert - espace_vert)));
			}


			// histogrammes
			Brush[] front_colors = {Brushes.Red, Brushes.Blue, Brushes.Green, Brushes.Violet, Brushes.Orange, Brushes.Yellow, Brushes.Tomato}; 
			Brush[] side_colors = {Brushes.Orange, Brushes.LightBlue, Brushes.LightGreen, Brushes.LightSteelBlue, Brushes.Coral, Brushes.Lime, Brushes.Pink}; 
			Brush[] top_colors = {Brushes.DarkRed, Brushes.DarkBlue, Brushes.DarkGreen, Brushes.DarkViolet, Brushes.DarkOrange, Brushes.Orange, Brushes.Red}; 

			// epaisseur des barres en 3D
			double thickness = 0.15 * width;
			// 45 degrees converted to radians, the slant of the 3D top and side faces.
			double alpha = 45 / (180 / Math.PI);

			for(int value = 0; value < Values.Length; value ++)
			{
				// The front face's top-left corner in screen coordinates, where y grows downward
				// from the top.
				double x = espace_horiz + value * (ecart_horiz + width);
				double y = PixelHeight - (Values[value] * ecart_virtual_vert + espace_vert);
				map_graphics.FillRectangle(front_colors[value % front_colors.Length], (float)x, (float)y, (float)width, (float)(Values[value] * ecart_virtual_vert));

				// Faces supérieure et latérale
				double xOrigin = value * (ecart_horiz + width);
				// The face corners below are first computed with y growing upward from the bottom,
				// and are converted to screen coordinates by subtracting from PixelHeight.
				double yOrigin = Values[value] * ecart_virtual_vert + espace_vert;

				double xDest01 = xOrigin + width;
				double yDest01 = yOrigin;

				double xDest02 = xOrigin + thickness * Math.Cos(alpha);
				// Adding thickness * sin(alpha) in the upward system moves the back edge of the
				// top face up and to the right by the bar thickness at 45 degrees.
				double yDest02 = yDest01 + thickness * Math.Sin(alpha);

				double xDest03 = xDest01 + thickness * Math.Cos(alpha);
				double yDest03 = yDest01 + thickness * Math.Sin(alpha);

				int origin_x = (int)(espace_horiz + xOrigin);
				int origin_y = (int)(PixelHeight - yOrigin);

				int dest_x = (int)(espace_horiz + xDest01);
				int dest_y = (int)(PixelHeight - yDest01);

				int dest_x2 = (int)(espace_horiz + xDest02);
				int dest_y2 = (int)(PixelHeight - yDest02);

				int dest_x3 = (int)(espace_horiz + xDest03);
				int dest_y3 = (int)(PixelHeight - yDest03);

				// The top face is the parallelogram between the front face's top edge and that
				// edge shifted back.
				map_graphics.FillPolygon(top_colors[value % top_colors.Length], 
					new Point[] {new Point(origin_x, origin_y), 
						new Point(dest_x, dest_y), 
						new Point(dest_x3, dest_y3), 
						new Point(dest_x2, dest_y2) }, 
					System.Drawing.Drawing2D.FillMode.Winding);

				// origin becomes the front face's bottom-right corner. dest_y2 moves the shifted
				// corner down by the bar height, so the side face runs from the slanted top edge
				// down to the baseline.
				origin_x = origin_x + (int)width;
				origin_y = (int)(PixelHeight - espace_vert);
				dest_x2 = dest_x3;
				dest_y2 = dest_y3 + (int)(Values[value] * ecart_virtual_vert);

				map_graphics.FillPolygon(side_colors[value % side_colors.Length], 
					new Point[] {new Point(dest_x, dest_y), 
									new Point(dest_x3, dest_y3),
									new Point(dest_x2, dest_y2),
									new Point(origin_x, origin_y)});

				// Ecrire les Labels
				map_graphics.DrawString(Names[value], letter_font, Brushes.Black, new Point((int)x, (int)(PixelHeight - espace_vert)));
			}

			// Affichage du titre
			Font title_font = new Font("Arial", 12f, FontStyle.Bold);
			// The title starts at half of largeur, so its left edge, not its centre, sits in the
			// middle.
			map_graphics.DrawString(ChartName, title_font, Brushes.Black, new Point ((int)largeur / 2, 10));
			// map_buffer is not disposed here because the cache keeps a reference to it after
			// rendering.
			map_graphics.Dispose();
			letter_font.Dispose();
			title_font.Dispose();


			// mise en cache de l'image
			long ticks = DateTime.Now.Ticks;
			// Combining the current ticks with a new GUID gives each render its own cache key, so
			// concurrent requests do not overwrite each other's image.
			string image_name = string.Format("image_{0}_{1}", ticks, Guid.NewGuid().ToString("N"));
			// Absolute expiry ten seconds ahead with no sliding expiration, so the browser must
			// request the image within that window.
			HttpContext.Current.Cache.Add(image_name, map_buffer , null, DateTime.Now.AddSeconds(10), TimeSpan.Zero, System.Web.Caching.CacheItemPriority.Normal, null);


			// Affichage de l'image
			output.WriteBeginTag("img");
			output.WriteAttribute("width", PixelWidth.ToString());
			output.WriteAttribute("height", PixelHeight.ToString());
			// The cache key is the only link between this markup and the stored bitmap.
			output.WriteAttribute("src", string.Format("get_image.aspx?name={0}", image_name));
			output.Write(HtmlTextWriter.SelfClosingTagEnd);
		}

		#endregion
	}
}
