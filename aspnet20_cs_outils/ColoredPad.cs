/*
 * Renders a clickable coloured swatch whose shade scales BaseColor by Value, read as a percentage
 * from 0 to 100, with optional << and >> links and an inline edit box. Clicks post back an
 * argument that RaisePostBackEvent maps to Up, Down, or switching Edit on or off. Up and Down
 * clamp Value to 0..100 and fire OnValueChanged. Because OnInit registers the control for postback
 * data, LoadPostData reads the edit box on each postback. When the parsed number differs from
 * Value, it stores the number and returns true, so the page later calls RaisePostDataChangedEvent,
 * which fires the same event. All settings live in ViewState.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing;
using System.Collections.Specialized;

namespace aspnet20_cs_outils
{
    /// <summary>
    /// COntrôle Pavé Coloré
    /// </summary>
    [ DefaultEvent("OnValueChanged"), ToolboxData("<{0}:ColoredPad runat=server></{0}:ColoredPad>") ]
    [DefaultProperty("Value")]
    public class ColoredPad : WebControl, IPostBackDataHandler, IPostBackEventHandler
    {
        /// <summary>
        /// Type d'un délégué pour l'évènement OnValueChanged
        /// </summary>
        public delegate void del_value_changed(double new_value);

        /// <summary>
        /// Evènement pour fixer la valeur du control
        /// </summary>
        private del_value_changed _OnValueChanged = null;

        #region ASP.NET
        /// <summary>
        /// Registration must happen during init so the page includes this control in the postback
        /// data pass of the same request.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // The edit field is posted as ID + "_value", not under the control's own ID, so
            // without this registration the page would not route that data to LoadPostData.
            Page.RegisterRequiresPostBack(this);
        }
        #endregion ASP.NET

        #region Propriétés
        /// <summary>
        /// Valeur du contrôle
        /// </summary>
        [Description("Valeur entre 0 et 100"), Category("Appearance"), DefaultValue("0")]
        public double Value
        {
            // Defaults to 0 when never stored. The setter itself does not clamp; only Up and Down
            // keep the value within 0..100.
            get
            {
                if (ViewState["Value"] != null)
                    return (double)ViewState["Value"];
                else
                    return 0;
            }
            set
            {
                ViewState["Value"] = value;
            }
        }

        /// <summary>
        /// Afficher la valeur du contrôle
        /// </summary>
        [Description("Indique si la valeur doit être affichée")]
        public bool DisplayValue
        {
            get
            {
                if (ViewState["DisplayValue"] != null)
                    return (bool)ViewState["DisplayValue"];
                else
                    return false;
            }
            set
            {
                ViewState["DisplayValue"] = value;
            }
        }

        /// <summary>
        /// Indique si la valeur est éditée
        /// </summary>
        [Description("Indique si la valeur est éditée")]
        public bool Edit
        {
            get
            {
                if (ViewState["Edit"] != null)
                    return (bool)ViewState["Edit"];
                else
                    return false;
            }
            set
            {
                ViewState["Edit"] = value;
            }
        }

        /// <summary>
        /// Afficher le navigation permettant l'incrémentation et la décrémentation
        /// </summary>
        [Description("Indique si les touches monter - baisser doivent être affichées")]
        public bool DisplayUpDown
        {
            get
            {
                if (ViewState["DisplayUpDown"] != null)
                    return (bool)ViewState["DisplayUpDown"];
                else
                    return false;
            }
            set
            {
                ViewState["DisplayUpDown"] = value;
            }
        }

        /// <summary>
        /// Pas d'incrémentation / décrémentation du contrôle
        /// </summary>
        [Description("Valeur entre 0 et 100 utilisée pour monter ou descendre la valeur du contrôle"), DefaultValue("10")]
        public double Step
        {
            // Defaults to 10, the amount Up and Down add or subtract per click.
            get
            {
                if (ViewState["Step"] != null)
                    return (double)ViewState["Step"];
                else
                    return 10;
            }
            set
            {
                ViewState["Step"] = value;
            }
        }

        /// <summary>
        /// Format d'affichage de la valeur du contrôle
        /// </summary>
        [Description("Format de la valeur. Utilise {0}")]
        public string Format
        {
            // An empty string means Render writes the raw number; otherwise the string is used as
            // a composite format with Value as {0}.
            get
            {
                if (ViewState["Format"] != null)
                    return (string)ViewState["Format"];
                else
                    return string.Empty;
            }
            set
            {
                ViewState["Format"] = value;
            }
        }

        /// <summary>
        /// Couleur de base
        /// </summary>
        [Description("Couleur de base")]
        public System.Drawing.Color BaseColor
        {
            get
            {
                if (ViewState["BaseColor"] != null)
                    return (Color)ViewState["BaseColor"];
                else
                    return Color.White;
            }
            set
            {
                ViewState["BaseColor"] = value;
            }
        }

        /// <summary>
        /// Couleur du Texte
        /// </summary>
        [Description("Couleur du Texte")]
        public System.Drawing.Color TextColor
        {
            get
            {
                if (ViewState["TextColor"] != null)
                    return (Color)ViewState["TextColor"];
                else
                    return Color.Black;
            }
            set
            {
                ViewState["TextColor"] = value;
            }
        }
        #endregion

        #region méthodes protected et private
        /// <summary>
        /// Rendu graphique du contrôle
        /// </summary>
        /// <param name="output"></param>
        protected override void Render(HtmlTextWriter output)
        {
            Color bc;

            // calcul de la couleur
            double dr = BaseColor.R;
            double dg = BaseColor.G;
            double db = BaseColor.B;

            // Each channel is scaled by Value as a percentage. For example, BaseColor (200, 100,
            // 50) at Value 50 gives (100, 50, 25).
            dr = (dr * Value / 100.0);
            dg = (dg * Value / 100.0);
            db = (db * Value / 100.0);

            // Packs the truncated channels as 0xRRGGBB. For example, (100, 50, 25) packs to
            // 0x643219, which FromArgb turns into a colour.
            int color_value = (int)dr << 16;
            color_value |= ((int)dg * 256);
            color_value |= (int)db;

            bc = System.Drawing.Color.FromArgb(color_value);		// couleur à partir des valeurs RGB


            // Affichage du contrôle
            output.WriteBeginTag("span");
            // The outer span wraps the optional down link, the swatch or editor, and the optional
            // up link, in that order.
            output.WriteAttribute("name", ID);
            output.Write('>');


            string js_script;
            // Navigation Down
            if (DisplayUpDown == true)
            {
                // The down link posts back with argument "down", which RaisePostBackEvent sends to
                // Down.
                js_script = "javascript:" + Page.GetPostBackEventReference(this, "down");
                output.WriteBeginTag("a");
                output.WriteAttribute("href", js_script);
                output.WriteAttribute("style", "color: black; background-color: white; text-decoration: none; font-weight: bold;");
                output.Write('>');
                output.Write("&nbsp;&lt;&lt;&nbsp;");
                output.WriteEndTag("a");
            }

            // Affichage
            if (Edit == true)
            {
                // In edit mode, the text box named ID + "_value" is the field LoadPostData reads.
                // The ok button posts back "valid" to leave edit mode.
                output.WriteBeginTag("input");
                output.WriteAttribute("type", "text");
                output.WriteAttribute("name", ID + "_value");
                output.WriteAttribute("size", "3");
                output.WriteAttribute("value", string.Format("{0}", Value));
                output.Write('>');

                output.WriteBeginTag("input");
                output.WriteAttribute("type", "button");
                output.WriteAttribute("name", ID + "_valid");
                output.WriteAttribute("value", "ok");
                output.WriteAttribute("onclick", Page.GetPostBackEventReference(this, "valid"));
                output.Write('>');
            }
            else
            {
                // In display mode, clicking the swatch posts back "edit", which switches to the
                // editor on the next render.
                js_script = "javascript:" + Page.GetPostBackEventReference(this, "edit");
                output.WriteBeginTag("a");
                output.WriteAttribute("href", js_script);
                output.WriteAttribute("style", "text-decoration: none; color: " + ColorTranslator.ToHtml(TextColor));
                output.Write('>');

                output.WriteBeginTag("span");
                output.WriteAttribute("style", string.Format("background-color: {0}; color: {1}", ColorTranslator.ToHtml(bc), ColorTranslator.ToHtml(TextColor)));
                output.WriteAttribute("name", ID);
                output.Write('>');
                // With DisplayValue off, non-breaking spaces keep the swatch visible even though
                // it has no text.
                if (DisplayValue == true)
                {
                    if (Format != string.Empty)
                        output.Write(string.Format(Format, Value));
                    else
                        output.Write(Value);
                }
                else
                    output.Write("&nbsp;&nbsp;&nbsp;");
                output.WriteEndTag("span");

                output.WriteEndTag("a");
            }

            // Navigation Up
            if (DisplayUpDown == true)
            {
                js_script = "javascript:" + Page.GetPostBackEventReference(this, "up");
                output.WriteBeginTag("a");
                output.WriteAttribute("href", js_script);
                output.WriteAttribute("style", "color: black; background-color: white; text-decoration: none; font-weight: bold;");
                output.Write('>');
                output.Write("&nbsp;&gt;&gt;&nbsp;");
                output.WriteEndTag("a");
            }

            output.WriteEndTag("span");
        }
        #endregion

        #region Evènements
        /// <summary>
        /// Evènement de validation de la valeur du contrôle
        /// </summary>
        public event del_value_changed OnValueChanged
        {
            // Handlers are stored in the private delegate field that Up, Down and
            // RaisePostDataChangedEvent invoke.
            add { _OnValueChanged += value; }
            remove { _OnValueChanged -= value; }
        }
        #endregion

        #region Méthodes Publiques
        /// <summary>
        /// Incrémenter la valeur du contrôle
        /// </summary>
        public void Up()
        {
            // Adds Step, then clamps to 100. For example, 95 plus 10 gives 105, stored as 100. The
            // event fires even when Value was already at 100 and did not change.
            Value += Step;		// incrémenter

            // calculer la nouvelle valeur
            if (Value > 100)
                Value = 100;

            // envoi de l'événement
            if (_OnValueChanged != null)
                _OnValueChanged(Value);
        }

        /// <summary>
        /// Décrémenter la valeur du contrôle
        /// </summary>
        public void Down()
        {
            // Subtracts Step, then clamps to 0. For example, 5 minus 10 gives -5, stored as 0. The
            // event fires even at the lower bound.
            Value -= Step;		// décrémenter

            // calculer la nouvelle valeur
            if (Value < 0)
                Value = 0;

            // envoi de l'événement
            if (_OnValueChanged != null)
                _OnValueChanged(Value);
        }
        #endregion Méthodes Publiques

        #region IPostBackDataHandler Members
        /// <summary>
        /// Returns false when the edit field was not posted, which is the case whenever the control
        /// was rendered outside edit mode. A parse failure leaves dval at 0, so unparsable text
        /// sets Value to 0 if it was non-zero. No 0..100 clamping is applied here.
        /// </summary>
        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            // récupération de la valeur
            // Si pas de valeur renvoyée, termine
            if (postCollection[ID + "_value"] == null)
                return false;

            string value = postCollection[ID + "_value"];
            double dval = 0;
            try
            {
                dval = double.Parse(value);
            }
            catch
            {
            }

            // Evaluation du changement de valeur
            if (dval != Value)
            {
                Value = dval;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// The page calls this after its postback data pass, only when LoadPostData returned true.
        /// </summary>
        public void RaisePostDataChangedEvent()
        {
            if (_OnValueChanged != null)
                _OnValueChanged(Value);
        }
        #endregion IPostBackDataHandler Members

        #region IPostBackEventHandler Members
        /// <summary>
        /// The page runs LoadPostData before this, so on "valid" the typed value is already stored
        /// when Edit is switched off. Any other argument is ignored.
        /// </summary>
        public void RaisePostBackEvent(string eventArgument)
        {
            switch (eventArgument)
            {
                case "up":
                    Up();
                    break;

                case "down":
                    Down();
                    break;

                case "edit":
                    Edit = true;
                    break;

                case "valid":
                    Edit = false;
                    break;

                default:
                    break;
            }
        }
        #endregion IPostBackEventHandler Members
    }
}
