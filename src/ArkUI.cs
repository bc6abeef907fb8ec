using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace GalvoRix
{
    /// <summary>
    /// Builds the fields of the settings panes and shows errors in place of a part.
    /// </summary>
    public class ArkUI
    {
        public static readonly ArkUI Instance = new ArkUI();

        /// <summary>
        /// Adds a radio list with one item per member of enumType, in Enum.GetNames order: text
        /// labels[i], value the member's name. The item whose value is selectedValue is selected.
        /// </summary>
        public RadioButtonList AddRadioList(Control parent, string id, string selectedValue, string label, Type enumType, string[] labels)
        {
            RadioButtonList list = new RadioButtonList() { ID = id };
            string[] names = Enum.GetNames(enumType);
            for (int i = 0; i < names.Length; i++)
            {
                list.Items.Add(new ListItem(labels[i], names[i]) { Selected = (names[i] == selectedValue) });
            }
            AddField(parent, id, label, list);
            return list;
        }

        public TextBox AddParsedField(Control parent, string id, string label, string text)
        {
            TextBox box = new TextBox() { ID = id, Text = text };
            AddField(parent, id, label, box);
            return box;
        }

        /// <summary>
        /// The wrapper is plain markup so its id stays exactly '{id}_Div', which the pane's script
        /// looks up; a server control's client id would get its container's prefix.
        /// </summary>
        private void AddField(Control parent, string id, string label, Control field)
        {
            parent.Controls.Add(new LiteralControl("<div id='" + id + "_Div'>" + label + "<br />"));
            parent.Controls.Add(field);
            parent.Controls.Add(new LiteralControl("</div>"));
        }

        /// <summary>
        /// The script shared by the settings panes. Each pane's own script finds its wrappers by
        /// getElementById, which older browsers offer only as document.all.
        /// </summary>
        public void AddJavaScript(Control parent)
        {
            parent.Controls.Add(new LiteralControl(@"
<script language='javascript' type='text/javascript'>
if (!document.getElementById && document.all) {
    document.getElementById = function (id) { return document.all[id]; };
}
</script>
            "));
        }

        /// <summary>
        /// The message is written as markup, since the license message is HTML.
        /// </summary>
        public void PrintException(Control parent, Exception e)
        {
            parent.Controls.Add(new LiteralControl(e.Message));
        }
    }
}
