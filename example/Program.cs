// The start: does SharePoint's part for one request. It builds a small site collection on the
// stand-in, places a CaltaLio and its settings pane on a page, applies the posted settings given
// as arguments (name=value, a name being a field's id) and writes the rendered page to stdout.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Web.UI;
using GalvoRix;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;

class Program
{
    static void Main(string[] args)
    {
        SPWeb root = new SPWeb(null, "Home", "/");
        SPWeb projects = new SPWeb(root, "Projects", "/projects");
        new SPWeb(projects, "Alpha", "/projects/alpha");
        new SPWeb(projects, "Beta", "/projects/beta");
        new SPWeb(root, "Teams", "/teams");
        SPContext.Current = new SPContext(new SPSite(root), root);

        Page page = new Page() { EnableEventValidation = false };
        CaltaLio part = new CaltaLio();
        ToolPane pane = new ToolPane() { SelectedWebPart = part };
        page.Controls.Add(pane);
        page.Controls.Add(part);
        ToolPart[] toolParts = part.GetToolParts();
        foreach (ToolPart toolPart in toolParts)
        {
            pane.Controls.Add(toolPart);
            // FindControl creates the pane's child controls before posted data is loaded.
            toolPart.FindControl("");
        }

        if (args.Length > 0)
        {
            NameValueCollection form = new NameValueCollection();
            foreach (string arg in args)
            {
                string[] pair = arg.Split(new char[] { '=' }, 2);
                Control control = page.FindControl(pair[0]);
                if (control == null)
                    throw new ArgumentException("No field has the id " + pair[0]);
                form[control.UniqueID] = pair.Length > 1 ? pair[1] : "";
                ((IPostBackDataHandler)control).LoadPostData(control.UniqueID, form);
            }
            foreach (ToolPart toolPart in toolParts)
            {
                toolPart.ApplyChanges();
            }
        }

        // The part's controls are created once the settings are applied.
        part.FindControl("");
        StringWriter html = new StringWriter();
        HtmlTextWriter writer = new HtmlTextWriter(html);
        writer.Write("<html><body>\n<h2>Settings</h2>\n");
        pane.RenderControl(writer);
        writer.Write("\n<h2>Part</h2>\n");
        part.RenderControl(writer);
        writer.Write("\n</body></html>\n");
        writer.Flush();
        Console.Write(html.ToString());
    }
}
