/*
 * Extends TextBox so its text is read as a number through Value, which yields 0 when the text does
 * not parse, and can show negative values in red. DisplayNegativeInRed is kept in control state,
 * paired with the base TextBox control state, so it persists even with view state disabled. When
 * the text changes on postback, an unparsable entry is replaced with "0".
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing;

namespace aspnet20_cs_outils
{
    /// <summary>
    /// Contrôle de saisie numérique
    /// </summary>
    [ DefaultProperty("Value"), ToolboxData("<{0}:NumericTextBox runat=server></{0}:NumericTextBox>") ]
    public class NumericTextBox : TextBox
    {
        #region Variables Membres
        /// <summary>
        /// Held in a plain field and round-tripped through SaveControlState and LoadControlState
        /// instead of ViewState.
        /// </summary>
        private bool displayNegativeInRed = false;
        #endregion

        #region ASP.NET
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Without this registration the page would not call SaveControlState and
            // LoadControlState for this control.
            Page.RegisterRequiresControlState(this);
            this.TextChanged += new EventHandler(NumericTextBox_TextChanged);
        }

        /// <summary>
        /// Writing Value = 0 replaces the bad text with "0", so the next render shows a number.
        /// </summary>
        void NumericTextBox_TextChanged(object sender, EventArgs e)
        {
            try
            {
                double.Parse(this.Text);
            }
            catch
            {
                Value = 0;
            }
        }

        #endregion

        #region Propriétés
        /// <summary>
        /// la valeur du contrôle
        /// </summary>
        [ Description("Valeur du contrôle")]
        public double Value
        {
            get
            {
                // double.Parse follows the current culture, so the accepted decimal separator
                // depends on the thread's culture. Empty or invalid text reads as 0.
                double val;
                try
                {
                    val = double.Parse(this.Text);
                }
                catch
                {
                    val = 0;
                }
                return val;
            }
            set
            {
                this.Text = value.ToString();
            }
        }

        /// <summary>
        /// Must unpack the Pair in the same order SaveControlState builds it: base state first,
        /// then the flag.
        /// </summary>
        protected override void  LoadControlState(object savedState)
        {
            Pair state = savedState as Pair;
            if(state != null)
            {
                base.LoadControlState(state.First);
                this.displayNegativeInRed = (bool)state.Second;
            }

        }

        protected override object  SaveControlState()
        {
            object baseState = base.SaveControlState();
            return new Pair(baseState, displayNegativeInRed);
        }

        /// <summary>
        /// Afficher une valeur nagative en rouge
        /// </summary>
        public bool DisplayNegativeInRed
        {
            get { return displayNegativeInRed; }
            set { displayNegativeInRed = value; }
        }
        #endregion

        #region méthodes protected et private
        /// <summary>
        /// ForeColor is switched to red only for the duration of base.Render and then restored, so
        /// the change does not outlast this render.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            Color color = Color.Black;
            if (Value < 0 && DisplayNegativeInRed)
            {
                color = ForeColor;
                ForeColor = Color.Red;
            }

            base.Render(writer);

            if (Value < 0 && DisplayNegativeInRed)
            {
                ForeColor = color;
            }
        }

        #endregion
    }
}
