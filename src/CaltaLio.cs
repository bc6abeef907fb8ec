/*
 * Renders a list of sites as links, a drop-down list, buttons, a tree or custom XSLT output, and
 * provides the settings pane that edits it. CaltaLio.CreateChildControls checks a license key and
 * then calls CreateHierarchyControls. That method fetches an XML site feed from ArkContext, shaped
 * by SiteType, ExcludeThis, the parsed depth and an indent string, and turns it into HTML through
 * a stylesheet or into a TreeView. The pane loads the part's shared properties into its controls
 * when built, and ApplyChanges writes them back. Enum settings pass between the two as member-name
 * strings, and pane script shows or hides rows for the chosen display and icon types.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;

namespace GalvoRix
{
    /// <summary>
    /// Settings pane for CaltaLio. Each radio list's values are enum member names, which
    /// ApplyChanges parses back and the script below compares against.
    /// </summary>
    internal class GalvoRixActiveHierarchyToolPart : ToolPart
    {
        protected CaltaLio MyWebPart
        {
            get
            {
                // Throws InvalidCastException if the selected part is not a CaltaLio. This pane is
                // only handed out by CaltaLio.GetToolParts.
                return (CaltaLio)this.ParentToolPane.SelectedWebPart;
            }
        }


        public GalvoRixActiveHierarchyToolPart() 
        {
            this.Title = "GalvoRix.com Active Hierarchy Web Part";
        }

        RadioButtonList ctlIndentStr;

        RadioButtonList ctlDisplayType;
        TextBox ctlCustomXSLT;

        RadioButtonList ctlSiteType;
        TextBox ctlMaxDepth;

        CheckBox ctlExcludeThis;

        RadioButtonList ctlIconType;
        TextBox ctlCustomSiteIcon;

        protected override void CreateChildControls()
        {
            base.CreateChildControls();


            ArkUI.Instance.AddJavaScript(this);
            // Current settings are passed as strings, so enum properties go in as member names
            // such as "DropDown". The script below looks up elements whose ids are the names given
            // here plus "_Div".
            ctlDisplayType = ArkUI.Instance.AddRadioList(this, "ctlDisplayType", this.MyWebPart.DisplayType.ToString(), "Display Type", typeof(CaltaLio.DisplayTypeEnum), new string[] {"Links", "Drop-Down List", "Buttons", "Tree", "Custom"});
            ctlCustomXSLT = ArkUI.Instance.AddParsedField(this, "ctlCustomXSLT", "Custom XSLT", null);

            ctlSiteType = ArkUI.Instance.AddRadioList(this, "ctlSiteType", this.MyWebPart.SiteType.ToString(), "Display sites", typeof(CaltaLio.SiteTypeEnum), new string[] { "Sub-sites of this site", "All sites" });

            ctlExcludeThis = new CheckBox()
            {
                Text = "Exclude this site", 
                Checked = this.MyWebPart.ExcludeThis
            };
            this.Controls.Add(ctlExcludeThis);
            this.Controls.Add(new LiteralControl("<br /><br />"));
            ctlMaxDepth = ArkUI.Instance.AddParsedField(this, "ctlMaxDepth", "Maximum Depth (optional)", null);

            ctlIndentStr = ArkUI.Instance.AddRadioList(this, "ctlIndentStr", this.MyWebPart.IndentStr, "Indentation", typeof(CaltaLio.StandardIndent), new string[] { "None", "Indent" });

            ctlIconType = ArkUI.Instance.AddRadioList(this, "ctlIconType", this.MyWebPart.IconType.ToString(), "Icons", typeof(CaltaLio.IconTypeEnum), new string[] { "None", "Show Icons", "Custom" });
            ctlCustomSiteIcon = ArkUI.Instance.AddParsedField(this, "ctlCustomSiteIcon", "Custom Site Icon", null);

            // If the stored IndentStr matched no item, the first item ("None") is selected.
            // Otherwise ApplyChanges would call Enum.Parse on an empty SelectedValue, which
            // throws.
            if (ctlIndentStr.SelectedIndex == -1)
            {
                ctlIndentStr.Items[0].Selected = true;
            }
            ctlCustomXSLT.Text = MyWebPart.CustomXSLT;
            ctlMaxDepth.Text = MyWebPart.MaxDepth;
            ctlCustomSiteIcon.Text = MyWebPart.CustomSiteIcon;


            // Each item passes its value, an enum member name, to the script. That is why the
            // script compares against 'DropDown' and 'Tree' rather than the visible labels.
            foreach (ListItem li in ctlDisplayType.Items)
            {
                li.Attributes.Add("onclick", "OnClickDisplayType('" + li.Value + "')");
            }

            foreach (ListItem li in ctlIconType.Items)
            {
                li.Attributes.Add("onclick", "OnClickIconType('" + li.Value + "')");
            }

            // Added after every field so that the trailing calls in the script run once the divs
            // they toggle are already in the page.
            AddJavaScript();
        }

        protected void AddJavaScript()
        {
            // Indentation is offered only for DropDown and Links, the same two styles for which
            // CaltaLio passes an indent string.
            Controls.Add(new LiteralControl(@"
<script language='javascript' type='text/javascript'>
function OnClickDisplayType(val) {
    if (val == 'Custom') {
        document.getElementById('ctlCustomXSLT_Div').style.display = 'block';
    } else {
        document.getElementById('ctlCustomXSLT_Div').style.display = 'none';
    }
    if (val == 'DropDown' || val == 'Links') {
        document.getElementById('ctlIndentStr_Div').style.display = 'block';
    } else {
        document.getElementById('ctlIndentStr_Div').style.display = 'none';
    }
    if (val == 'Tree') {
        document.getElementById('ctlIconType_Div').style.display = 'block';
    } else {
        document.getElementById('ctlIconType_Div').style.display = 'none';
    }
}
function OnClickIconType(val) {
    if (val == 'Custom') {
        document.getElementById('ctlCustomSiteIcon_Div').style.display = 'block';
    } else {
        document.getElementById('ctlCustomSiteIcon_Div').style.display = 'none';
    }
}
OnClickDisplayType('" + this.MyWebPart.DisplayType.ToString() + @"');
OnClickIconType('" + this.MyWebPart.IconType.ToString() + @"');
</script>
            "));
        }

        public override void ApplyChanges()
        {
            base.ApplyChanges();
            // Enum.Parse throws if a list has no selection or a value is not a member name.
            // Renaming an enum member therefore breaks both this parsing and any stored setting
            // that uses the old name.
            this.MyWebPart.IconType = (CaltaLio.IconTypeEnum)Enum.Parse(typeof(CaltaLio.IconTypeEnum), ctlIconType.SelectedValue);
            this.MyWebPart.DisplayType = (CaltaLio.DisplayTypeEnum)Enum.Parse(typeof(CaltaLio.DisplayTypeEnum), ctlDisplayType.SelectedValue);
            this.MyWebPart.CustomXSLT = ctlCustomXSLT.Text;
            this.MyWebPart.SiteType = (CaltaLio.SiteTypeEnum)Enum.Parse(typeof(CaltaLio.SiteTypeEnum), ctlSiteType.SelectedValue);
            // Round-trips through the enum so only a StandardIndent name such as "FourSpaces" is
            // stored, which is what CaltaLio compares against.
            this.MyWebPart.IndentStr = Enum.Parse(typeof(CaltaLio.StandardIndent), ctlIndentStr.SelectedValue).ToString();
            this.MyWebPart.ExcludeThis = ctlExcludeThis.Checked;
            this.MyWebPart.MaxDepth = ctlMaxDepth.Text;
            // An empty custom icon box is saved as the standard folder image path, the same one
            // the tree uses for IconTypeEnum.Standard.
            this.MyWebPart.CustomSiteIcon = (ctlCustomSiteIcon.Text == "" ? "/_layouts/images/folder.gif" : ctlCustomSiteIcon.Text);

            // Re-runs the toggles so the XSLT, indentation, icon and custom icon rows show or hide
            // for the newly saved display and icon types.
            this.Controls.Add(new LiteralControl (@"
<script language='javascript' type='text/javascript'>
OnClickDisplayType('" + this.MyWebPart.DisplayType.ToString() + @"');
OnClickIconType('" + this.MyWebPart.IconType.ToString() + @"');
</script>
            "));
            // The box is refilled from the property just written, so it shows what was saved.
            ctlCustomXSLT.Text = MyWebPart.CustomXSLT;
        }

    }

    [XmlRoot(Namespace = "GalvoRix")]
    [DisplayName("GalvoRix.com Active Hierarchy Web Part")]
    [Category("GalvoRix.com")]
    public class CaltaLio:WebPart
    {
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            try
            {
                // Any failure, whether the key check or an exception while building the hierarchy,
                // is caught below and shown through PrintException. The exception goes into the
                // part instead of propagating out of the page.
                if (!LicenseManager.Instance.ValidateKey("ActiveHierarchyWebPart"))
                    throw new LicenseException("<strong><u>Your trial license has expired.</u> Please purchase a valid license from http://www.sitehierarchyvendor.example/ if you wish to continue using this product.</strong>");

                CreateHierarchyControls();
            }
            catch (Exception e)
            {
                ArkUI.Instance.PrintException(this, e);
            }
        }

        /// <summary>
        /// Builds the part's controls for the chosen display type. CreateChildControls calls it
        /// once the license check has passed.
        /// </summary>
        protected void CreateHierarchyControls()
        {
            string RawXml;
            // Children uses the child-site feed, while All and any other value use the all-sites
            // feed. The first argument is the inverse of ExcludeThis. The indent is four
            // non-breaking spaces only when IndentStr is "FourSpaces" and the display is Links or
            // DropDown, so FourSpaces with Tree passes "".
            switch (this.SiteType)
            {
                case SiteTypeEnum.All:
                    RawXml = ArkContext.Instance.GetAllSiteListFeed(!ExcludeThis, ParsedMaxDepth, ((IndentStr == StandardIndent.FourSpaces.ToString() && (DisplayType == DisplayTypeEnum.Links || DisplayType == DisplayTypeEnum.DropDown)) ? "&#160;&#160;&#160;&#160;" : ""));
                    break;
                case SiteTypeEnum.Children:
                    RawXml = ArkContext.Instance.GetChildSiteListFeed(!ExcludeThis, ParsedMaxDepth, ((IndentStr == StandardIndent.FourSpaces.ToString() && (DisplayType == DisplayTypeEnum.Links || DisplayType == DisplayTypeEnum.DropDown)) ? "&#160;&#160;&#160;&#160;" : ""));
                    break;
                default:
                    RawXml = ArkContext.Instance.GetAllSiteListFeed(!ExcludeThis, ParsedMaxDepth, ((IndentStr == StandardIndent.FourSpaces.ToString() && (DisplayType == DisplayTypeEnum.Links || DisplayType == DisplayTypeEnum.DropDown)) ? "&#160;&#160;&#160;&#160;" : ""));
                    break;
            }

            if (this.DisplayType == DisplayTypeEnum.Tree)
            {
                TreeView tv = new TreeView();
                tv.Nodes.Add(new TreeNode("This Site"));

                XmlDataSource xds = new XmlDataSource();
                // Without caching, every build transforms the feed fetched for this request
                // instead of reusing a stored copy.
                xds.EnableCaching = false;
                xds.Data = RawXml;
                // Roots are rows whose ParentUrl equals no row's Url, and PrintChildren nests
                // under each Url the rows naming it as ParentUrl. For example, with A (parent X)
                // and B (parent A), X is absent, so A becomes a root with B as its child.
                xds.Transform = @"
<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>
<xsl:template match='/'>
  <items>
  <xsl:for-each select='/rowset/row/fields'>
    <xsl:variable name='Url' select=""field[@name = 'Url']"" />
    <xsl:variable name='Title' select=""field[@name = 'Title']"" />
    <xsl:variable name='ParentUrl' select=""field[@name = 'ParentUrl']"" />
    <xsl:if test=""not(/rowset/row/fields/field[@name = 'Url' and . = $ParentUrl])"">
      <item Url='{$Url}' Title='{$Title}'>
          <xsl:call-template name='PrintChildren'>
              <xsl:with-param name='ParentUrl' select='$Url' />
          </xsl:call-template>
      </item>
    </xsl:if>
  </xsl:for-each>
  </items>
</xsl:template>
<xsl:template name='PrintChildren'>
  <xsl:param name='ParentUrl' />
  <xsl:for-each select=""/rowset/row/fields[field[@name = 'ParentUrl' and . = $ParentUrl]]"">
    <xsl:variable name='Url' select=""field[@name = 'Url']"" />
    <xsl:variable name='Title' select=""field[@name = 'Title']"" />
    <item Url='{$Url}' Title='{$Title}'>
        <xsl:call-template name='PrintChildren'>
            <xsl:with-param name='ParentUrl' select='$Url' />
        </xsl:call-template>
     </item>
  </xsl:for-each>
</xsl:template>
</xsl:stylesheet>
                    ";
                tv.DataSource = xds;
                // Each item becomes a node whose text is Title and whose value and link are Url.
                tv.DataBindings.Add(new TreeNodeBinding()
                {
                    TextField = "Title",
                    DataMember = "item",
                    ValueField = "Url",
                    NavigateUrlField = "Url",
                    SelectAction = TreeNodeSelectAction.Select
                });
                // The "items" wrapper element also binds, producing a top-level node with no text
                // of its own. The loop below lifts its children to the top and drops it.
                tv.DataBindings.Add(new TreeNodeBinding()
                {
                    DataMember = "items"
                });
                tv.DataBind();
                // Walking backwards keeps index i on the original node, because lifted
                // children are inserted right after it and never revisited. Every node present
                // before the loop is removed, so only the lifted children remain, in the feed's
                // order. Each child is taken out of its old parent first, as Mono's
                // TreeNodeCollection.Add does not do that itself.
                for (int i = tv.Nodes.Count - 1; i >= 0; i--)
                {
                    for (int j = tv.Nodes[i].ChildNodes.Count - 1; j >= 0; j--)
                    {
                        TreeNode child = tv.Nodes[i].ChildNodes[j];
                        tv.Nodes[i].ChildNodes.RemoveAt(j);
                        tv.Nodes.AddAt(i + 1, child);
                    }
                    tv.Nodes.RemoveAt(i);
                }

                // With IconTypeEnum.None no image is set, so nodes keep the TreeView's default
                // look.
                if (IconType == IconTypeEnum.Standard)
                    tv.NodeStyle.ImageUrl = "/_layouts/images/folder.gif";
                if (IconType == IconTypeEnum.Custom)
                    tv.NodeStyle.ImageUrl = this.CustomSiteIcon;

                this.Controls.Add(tv);
            }
            else 
            {
                string xslt;
                switch (this.DisplayType)
                {
                    case DisplayTypeEnum.Links:
                        // Same stylesheet as the default case: one anchor and line break per row,
                        // in feed order.
                        xslt = @"
<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>
<xsl:template match='/'>
  <xsl:for-each select='/rowset/row/fields'>
    <xsl:variable name='Url' select=""field[@name = 'Url']"" />
    <xsl:variable name='Title' select=""field[@name = 'Title']"" />
    <a href='{$Url}'><xsl:value-of select='$Title' /></a><br />
  </xsl:for-each>
</xsl:template>
</xsl:stylesheet>
                    ";
                        break;
                    case DisplayTypeEnum.DropDown:
                        // UniqueID goes into the select's id so several parts on one page each
                        // find their own list. The blank first option means choosing any real site
                        // fires onchange and navigates to its Url.
                        xslt = @"
<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>
<xsl:template match='/'>
  <select id='Select_" + this.UniqueID + @"' onchange=""window.location = document.getElementById('Select_" + this.UniqueID + @"').options[document.getElementById('Select_" + this.UniqueID + @"').selectedIndex].value"">
  <option value=''></option>
  <xsl:for-each select='/rowset/row/fields'>
    <xsl:variable name='Url' select=""field[@name = 'Url']"" />
    <xsl:variable name='Title' select=""field[@name = 'Title']"" />
    <option value='{$Url}'><xsl:value-of select='$Title' /></option>
  </xsl:for-each>
  </select>
</xsl:template>
</xsl:stylesheet>
                    ";
                        break;
                    case DisplayTypeEnum.Buttons:
                        xslt = @"
<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>
<xsl:template match='/'>
  <xsl:for-each select='/rowset/row/fields'>
    <xsl:variable name='Url' select=""field[@name = 'Url']"" />
    <xsl:variable name='Title' select=""field[@name = 'Title']"" />
    <input type='button' value='{$Title}' data-url='{$Url}' onclick=""window.location = this.getAttribute('data-url')"" /><br />
  </xsl:for-each>
</xsl:template>
</xsl:stylesheet>
                    ";
                        break;
                    case DisplayTypeEnum.Custom:
                        // Used exactly as stored. It must accept the same rowset/row/fields feed
                        // as the built-in stylesheets.
                        xslt = this.CustomXSLT;
                        break;
                    default:
                        xslt = @"
<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>
<xsl:template match='/'>
  <xsl:for-each select='/rowset/row/fields'>
    <xsl:variable name='Url' select=""field[@name = 'Url']"" />
    <xsl:variable name='Title' select=""field[@name = 'Title']"" />
    <a href='{$Url}'><xsl:value-of select='$Title' /></a><br />
  </xsl:for-each>
</xsl:template>
</xsl:stylesheet>
                    ";
                        break;
                }
                // The transformed text is added as a literal, so whatever markup the stylesheet
                // emits reaches the page as HTML.
                this.Controls.Add(new LiteralControl(ArkContext.Instance.Transform(RawXml, xslt)));
             
            }
        }
    
        public override ToolPart[] GetToolParts()
        {
            // The standard web part settings pane comes first and this part's own pane second.
            // GalvoRixActiveHierarchyToolPart relies on being attached to a CaltaLio.
            ToolPart[] toolparts = new ToolPart[2];
            toolparts[0] = new WebPartToolPart();
            toolparts[1] = new GalvoRixActiveHierarchyToolPart();

            return toolparts;
        }

        public enum DisplayTypeEnum { Links, DropDown, Buttons, Tree, Custom };
        public enum IconTypeEnum { None, Standard, Custom };
        public enum SiteTypeEnum { Children, All };
        /// <summary>
        /// IndentStr stores these names as plain strings, and CreateHierarchyControls compares
        /// against StandardIndent.FourSpaces.ToString().
        /// </summary>
        public enum StandardIndent { None, FourSpaces };

        /// <summary>
        /// Shared storage keeps a single value for all users of the part. The same holds for each
        /// property below.
        /// </summary>
        [WebPartStorage(Storage.Shared)]
        [Category("GalvoRix.com Site Hierarchy Web Part")]
        [FriendlyName("Display Type")]
        [Browsable(true)]
        public DisplayTypeEnum DisplayType { get; set; }

        [WebPartStorage(Storage.Shared)]
        [Category("GalvoRix.com Site Hierarchy Web Part")]
        [FriendlyName("Site Type")]
        [Browsable(true)]
        public SiteTypeEnum SiteType { get; set; }

        [WebPartStorage(Storage.Shared)]
        [Category("GalvoRix.com Site Hierarchy Web Part")]
        [FriendlyName("Execlude This Site")]
        [Browsable(true)]
        public bool ExcludeThis { get; set; }

        [WebPartStorage(Storage.Shared)]
        [Category("GalvoRix.com Site Hierarchy Web Part")]
        [FriendlyName("Maximum Depth (optional)")]
        [Browsable(true)]
        public string MaxDepth { get; set; }
        /// <summary>
        /// MaxDepth is passed through GetTransformedRoot and then parsed as an integer. If parsing
        /// fails, as for "abc", TryParse leaves value at 0, and 0 is what the feed calls receive.
        /// </summary>
        public int ParsedMaxDepth
        {
            get
            {
                string s = ArkContext.Instance.GetTransformedRoot(this.MaxDepth);
                int value = 0;
                int.TryParse(s, out value);
                return value;
            }
        }

        /// <summary>
        /// Holds a StandardIndent member name written by ApplyChanges, not the indent characters
        /// themselves.
        /// </summary>
        [WebPartStorage(Storage.Shared)]
        [Category("GalvoRix.com Site Hierarchy Web Part")]
        [FriendlyName("Indent String")]
        [Browsable(true)]
        public string IndentStr { get; set; }

        [WebPartStorage(Storage.Shared)]
        [Category("GalvoRix.com Site Hierarchy Web Part")]
        [FriendlyName("Site Icon")]
        [Browsable(true)]
        public IconTypeEnum IconType { get; set; }

        /// <summary>
        /// A URL used as the tree's node image when IconType is Custom. ApplyChanges substitutes
        /// the folder image when it is left empty.
        /// </summary>
        [WebPartStorage(Storage.Shared)]
        [Category("GalvoRix.com Site Hierarchy Web Part")]
        [FriendlyName("Custom Site Icon")]
        [Browsable(true)]
        public string CustomSiteIcon { get; set; }

        /// <summary>
        /// The whole stylesheet used when DisplayType is Custom. The pane keeps it even when
        /// another display type is chosen.
        /// </summary>
        [WebPartStorage(Storage.Shared)]
        [Category("GalvoRix.com Site Hierarchy Web Part")]
        [FriendlyName("Custom XSLT")]
        [Browsable(true)]
        public string CustomXSLT { get; set; }

    }

}
