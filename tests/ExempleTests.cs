/*
 * Runs end-to-end checks against the sample page served by the SiteExemple fixture, which xUnit
 * creates once and shares across every test in this class. Each test fetches the page or posts it
 * back through the fixture, pulls values out of the returned HTML with Extrait, and asserts on
 * markup, on served bytes or, for the chart, on pixels of the decoded PNG. The pixel helpers read
 * the Bitmap returned by Graphique and judge the chart's shape loosely instead of comparing exact
 * images.
 */
using System.Drawing;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Composants.Tests
{
    /// <summary>
    /// Un test par usage, sur la page example/Default.aspx servie par fastcgi-mono-server4 et nginx.
    /// </summary>
    public class ExempleTests : IClassFixture<SiteExemple>
    {
        private readonly SiteExemple site;

        public ExempleTests(SiteExemple site)
        {
            this.site = site;
        }

        /// <summary>
        /// Singleline lets '.' match across line breaks. The method returns the first capture
        /// group, so motif must contain at least one group, and it fails the test with the pattern
        /// in the message when nothing matches.
        /// </summary>
        private static string Extrait(string page, string motif)
        {
            Match m = Regex.Match(page, motif, RegexOptions.Singleline);
            Assert.True(m.Success, "introuvable : " + motif);
            return m.Groups[1].Value;
        }

        [Fact]
        public void FakeControl_sert_son_script_incorpore_apres_son_balisage()
        {
            // The script URL is captured only when it directly follows FakeControl1's empty span,
            // so a script emitted anywhere else fails the test. The group leaves out the leading
            // slash so that the path can be appended to the fixture's Url.
            string url = Extrait(site.Get(""), "<span id=\"FakeControl1\"></span><script src=\"/(WebResource\\.axd[^\"]+)\"");
            string type;
            // The URL comes out of an HTML attribute, where '&' is written as "&amp;". It must be
            // turned back into '&' before the query string is requested.
            byte[] script = site.GetOctets(url.Replace("&amp;", "&"), out type);

            Assert.StartsWith("text/javascript", type);
            // Compares the response byte for byte with the source file under the repository root,
            // so any change the server makes to the content fails the test.
            Assert.Equal(File.ReadAllBytes(Path.Combine(site.Racine, "ComposantsJavaScript/ModuleIncorpore.js")), script);
        }

        private Bitmap Graphique(string page)
        {
            string type;
            // Finds the 400x200 chart image whose name starts with "image_", downloads it, checks
            // that it is served as PNG and decodes it.
            byte[] png = site.GetOctets(Extrait(page, "<img width=\"400\" height=\"200\" src=\"(get_image\\.aspx\\?name=image_\\w+)\""), out type);
            Assert.Equal("image/png", type);
            return new Bitmap(new MemoryStream(png));
        }

        /// <summary>
        /// Counts only pixels whose ARGB equals opaque Color.Blue exactly, so antialiased or shaded
        /// blues are not counted.
        /// </summary>
        private static int PixelsBleus(Bitmap image, int ligne)
        {
            int n = 0;
            for (int x = 0; x < image.Width; x++)
                if (image.GetPixel(x, ligne).ToArgb() == Color.Blue.ToArgb())
                    n++;
            return n;
        }

        /// <summary>
        /// Scans columns from right to left and returns the first column that contains the colour,
        /// which is the rightmost x holding it. Returns -1 when the colour is absent.
        /// </summary>
        private static int DerniereColonne(Bitmap image, Color couleur)
        {
            for (int x = image.Width - 1; x >= 0; x--)
                for (int y = 0; y < image.Height; y++)
                    if (image.GetPixel(x, y).ToArgb() == couleur.ToArgb())
                        return x;
            return -1;
        }

        /// <summary>
        /// Returns true as soon as any pixel in the left strip is darker than half brightness. A
        /// blank, light margin returns false.
        /// </summary>
        private static bool GraduationsLisibles(Bitmap image)
        {
            // Les valeurs de l'axe vertical sont écrites à gauche des repères (x < 13).
            for (int x = 0; x < 13; x++)
                for (int y = 0; y < image.Height; y++)
                    if (image.GetPixel(x, y).GetBrightness() < 0.5f)
                        return true;
            return false;
        }

        [Fact]
        public void ChartControl_garde_son_echelle_apres_un_postback_et_refuse_un_nom_inconnu()
        {
            string page = site.Get("");
            // The same checks run on the first render and on the render after an "up" postback, so
            // the chart's scale must not change with a postback.
            foreach (string p in new[] { page, site.PostBack(page, "ColoredPad1", "up") })
            {
                Bitmap image = Graphique(p);
                Assert.Equal(new Size(400, 200), image.Size);
                // La plus haute barre (47, bleue) monte presque en haut et garde sa largeur.
                Assert.True(PixelsBleus(image, 25) > 20);
                // On a 200-pixel-high image, row 25 is near the top and row 150 is low. More than
                // 20 blue pixels on both rows means the bar is tall and has the same width high
                // and low.
                Assert.True(PixelsBleus(image, 150) > 20);
                // Faces supérieure (bleu foncé) et latérale (bleu clair) collées au bord droit de la barre.
                int droite = DerniereColonne(image, Color.Blue);
                // The darker and lighter faces must end 1 to 8 pixels to the right of the front
                // face. For example, if blue ends at x=300, dark blue must end between 301 and
                // 308.
                Assert.InRange(DerniereColonne(image, Color.DarkBlue) - droite, 1, 8);
                Assert.InRange(DerniereColonne(image, Color.LightBlue) - droite, 1, 8);
                Assert.True(GraduationsLisibles(image));
            }

            // WebClient throws WebException on a non-success status, and its Response carries the
            // 404.
            WebException e = Assert.Throws<WebException>(() => site.Get("get_image.aspx?name=inconnu"));
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)e.Response).StatusCode);
        }

        [Fact]
        public void ColoredPad_monte_d_un_pas_et_previent_la_page()
        {
            // After "up", the value reads 60 both in the pad's label and in the page's Valeur
            // span, which shows that the page received the change.
            string page = site.PostBack(site.Get(""), "ColoredPad1", "up");

            Assert.Contains("background-color: #990000; color: Black\" name=\"ColoredPad1\">60 %", page);
            Assert.Contains("<span id=\"Valeur\">60</span>", page);
        }

        [Fact]
        public void ColoredPad_edite_puis_enregistre_la_valeur_saisie()
        {
            // The "edit" argument replaces the label with a text input named ColoredPad1_value,
            // filled with the current value, 50.
            string page = site.PostBack(site.Get(""), "ColoredPad1", "edit");
            Assert.Contains("name=\"ColoredPad1_value\" size=\"3\" value=\"50\"", page);

            // "valid" posts the typed value as an extra field. The input then disappears, and both
            // the label and the span show 75.
            page = site.PostBack(page, "ColoredPad1", "valid", "ColoredPad1_value", "75");
            Assert.DoesNotContain("ColoredPad1_value", page);
            Assert.Contains("name=\"ColoredPad1\">75 %", page);
            Assert.Contains("<span id=\"Valeur\">75</span>", page);
        }

        [Fact]
        public void NumericTextBox_affiche_un_negatif_en_rouge_et_remet_a_zero_un_texte_invalide()
        {
            string page = site.Get("");
            // The empty argument posts only the field value. A negative number is rendered with a
            // red inline style.
            string rouge = site.PostBack(page, "NumericTextBox1", "", "NumericTextBox1", "-12");
            Assert.Matches("<input type=\"text\" value=\"-12\"[^>]*style=\"color:Red;\"", rouge);

            // Posts back from the red page; the non-numeric text comes back as 0.
            string zero = site.PostBack(rouge, "NumericTextBox1", "", "NumericTextBox1", "abc");
            Assert.Matches("<input type=\"text\" value=\"0\"[^>]*id=\"NumericTextBox1\" />", zero);
        }

        [Fact]
        public void PictureBrowser_image_suivante_montre_la_deuxieme_ligne()
        {
            string page = site.PostBack(site.Get(""), "PictureBrowser1", "next");

            // After "next", the first alt text inside PictureBrowser1 is "green", the second of
            // red, green, blue.
            Assert.Equal("green", Extrait(page, "<span id=\"PictureBrowser1\">.*?alt=\"(\\w+)\".*?</span>"));
        }

        [Fact]
        public void PictureBrowser_miniatures_montre_toutes_les_lignes_entre_entete_et_pied()
        {
            // The lazy capture ends at the closing span that comes just before the aspNetHidden
            // div, so the inner thumbnail spans stay inside the capture.
            string miniatures = Extrait(site.Get(""), "<span id=\"PictureBrowser2\">(.*?)</span>\\s*<div class=\"aspNetHidden\">");

            // The pattern is anchored: the header, exactly three 40-pixel thumbnails, then the
            // footer, with nothing else between them.
            Assert.Matches("^<div>\\s*Miniatures :\\s*</div>(<span><img src=\"[^\"]*\" alt=\"\\w+\" width=\"40\" /></span>){3}<div>\\s*Fin des miniatures\\s*</div>$", miniatures);
            Assert.Matches("alt=\"red\".*alt=\"green\".*alt=\"blue\"", miniatures);
        }
    }
}
