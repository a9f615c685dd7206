/*
 * Wraps one TextBox (content) and a Panel (pnlmodule) as a reusable editor control. It exposes the
 * box's size in pixels, its text, and a write-only mode switch that sets the text mode and whether
 * the panel is shown.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace Dotnet.Controls
{
    public class HtmlEdit : System.Web.UI.UserControl
    {
        protected Panel pnlmodule;
        protected TextBox content;

        private void Page_Load(object sender, EventArgs e)
        {

        }

        public void SetControl(Control ctrl)
        {

        }

        public void GetControl(Wizard ctrl)
        {

        }

        public double Width
        {
            get
            {
                // Returns only the numeric part of the Unit, so the unit type is lost on the way
                // out; an unset width reads as 0.
                return content.Width.Value;
            }
            set
            {
                // The value is always taken as pixels, so setting 400 gives a 400px wide box.
                Unit u = new Unit(value, UnitType.Pixel);
                content.Width = u;

            }
        }
        public double Height
        {
            get { return content.Height.Value; }
            set
            {
                Unit u = new Unit(value, UnitType.Pixel);
                content.Height = u;
            }
        }

        public string Text
        {
            get { return content.Text; }
            set { content.Text = value; }
        }

        /// <summary>
        /// Write-only: the chosen mode can't be read back, only seen through the panel's visibility
        /// and the box's TextMode.
        /// </summary>
        public string HtmlModule
        {
            set
            {
                // Matching ignores case, so "MultiLine" works. A value matching none of the three
                // names changes nothing, and a null value throws on ToLower.
                if (value.ToLower() == "multiline")
                {
                    pnlmodule.Visible = true;
                    content.TextMode = TextBoxMode.MultiLine;

                }
                if (value.ToLower() == "simplemultiline")
                {
                    pnlmodule.Visible = false;
                    content.TextMode = TextBoxMode.MultiLine;
                }

                if (value.ToLower() == "singleline")
                {
                    pnlmodule.Visible = false;
                    content.TextMode = TextBoxMode.SingleLine;
                }

            }
        }

    }
}
