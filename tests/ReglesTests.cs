/*
 * Checks the controls directly, without a server: clamping and change notification in ColoredPad,
 * how its LoadPostData reads posted text, and index clamping in PictureBrowser.
 */
using System.Collections.Specialized;
using aspnet20_cs_outils;
using Xunit;

namespace Composants.Tests
{
    /// <summary>
    /// Les règles sur lesquelles reposent les usages, sur les contrôles seuls.
    /// </summary>
    public class ReglesTests
    {
        [Fact]
        public void ColoredPad_borne_a_100_en_montant_et_a_0_en_descendant()
        {
            ColoredPad pad = new ColoredPad { Value = 95, Step = 10 };
            double recu = -1;
            // The handler keeps the last value passed to it. The starting value of -1 shows
            // whether the handler fired at all.
            pad.OnValueChanged += v => recu = v;

            // 95 + 10 = 105 is clamped to 100, and the event receives the clamped value.
            pad.Up();
            Assert.Equal(100, pad.Value);
            Assert.Equal(100, recu);

            pad.Value = 5;
            // 5 - 10 = -5 is clamped to 0.
            pad.Down();
            Assert.Equal(0, pad.Value);
            Assert.Equal(0, recu);
        }

        [Fact]
        public void ColoredPad_lit_un_texte_invalide_comme_0_et_ignore_un_postback_sans_saisie()
        {
            ColoredPad pad = new ColoredPad { ID = "pad", Value = 40 };

            // With no "pad_value" key, the method reports no change and leaves 40 in place.
            Assert.False(pad.LoadPostData("pad", new NameValueCollection()));
            Assert.Equal(40, pad.Value);

            // The posted field is named after the ID plus "_value". Unparsable text counts as a
            // change and gives 0.
            Assert.True(pad.LoadPostData("pad", new NameValueCollection { { "pad_value", "quarante" } }));
            Assert.Equal(0, pad.Value);
        }

        [Fact]
        public void PictureBrowser_borne_l_index_aux_images_existantes()
        {
            PictureBrowser browser = new PictureBrowser { PictureCount = 3 };

            // With 3 pictures, the valid indexes are 0 to 2, so 5 becomes 2 and -1 becomes 0.
            browser.CurrentPictureIndex = 5;
            Assert.Equal(2, browser.CurrentPictureIndex);

            browser.CurrentPictureIndex = -1;
            Assert.Equal(0, browser.CurrentPictureIndex);
        }
    }
}
