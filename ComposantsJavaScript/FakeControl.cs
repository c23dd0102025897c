/*
 * Renders the control's base markup, then appends a script tag pointing at the JavaScript file
 * embedded in this assembly and registered by the attribute below.
 */
using System.Security.Permissions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

[assembly: WebResource("ComposantsJavascript.ModuleIncorpore.js", "text/javascript")]

namespace ComposantsJavaScript
{
    [AspNetHostingPermission(SecurityAction.Demand,Level = AspNetHostingPermissionLevel.Minimal)]
    public class FakeControl : WebControl
    {
        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);

            writer.Write("<script src=\"" + GetRef()  + "\" type='text/javascript'></script>");
        }

        public string GetRef()
        {
            // The name must match the one registered in the WebResource attribute, and GetType()
            // resolves it against the runtime type's assembly.
            return this.Page.ClientScript.GetWebResourceUrl(GetType(),
                "ComposantsJavascript.ModuleIncorpore.js");
        }
    }
}
