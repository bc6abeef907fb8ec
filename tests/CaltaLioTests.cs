/*
 * Checks the site navigation part against a small site tree set as SPContext.Current. Part builds
 * the tree, picks the current site and puts a part on a page; UnlockedPart builds and renders it;
 * Matches pulls attribute values out of the markup, so order is checked as well as content. Feed
 * tests cover each display type and the site type, exclude and depth settings. Pane builds the
 * settings pane; the last tests read its fields and post values through it as the host does.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalvoRix;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Xunit;
using Display = GalvoRix.CaltaLio.DisplayTypeEnum;

public class CaltaLioTests
{
    /// <summary>
    /// Four no-break spaces: the Links test expects this text once per level below the start site
    /// under IndentStr "FourSpaces", and the DropDown test under the same setting.
    /// </summary>
    const string Indent = "\u00A0\u00A0\u00A0\u00A0";

    /// <summary>
    /// Starts behind the licence check, which the stand-in always refuses.
    /// </summary>
    class UnlockedPart : CaltaLio
    {
        public string Build()
        {
            // Builds the controls from the part's current settings, so each test sets properties
            // first and calls Build last.
            CreateHierarchyControls();
            return CaltaLioTests.Render(this);
        }
    }

    static string Render(Control control)
    {
        StringWriter html = new StringWriter();
        control.RenderControl(new HtmlTextWriter(html));
        return html.ToString();
    }

    static string[] Matches(string html, string pattern)
    {
        // Returns capture group 1 of each match in document order, so every pattern passed in
        // needs exactly one group.
        return Regex.Matches(html, pattern).Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
    }

    // Home (/) holds Alpha (/a), which holds R&D (/a/b), which holds Delta (/a/b/d); then Gamma (/c).
    static UnlockedPart Part(string currentUrl, Display display)
    {
        SPWeb root = new SPWeb(null, "Home", "/");
        SPWeb a = new SPWeb(root, "Alpha", "/a");
        SPWeb b = new SPWeb(a, "R&D", "/a/b");
        SPWeb[] webs = { root, a, b, new SPWeb(b, "Delta", "/a/b/d"), new SPWeb(root, "Gamma", "/c") };
        // Every call replaces the static SPContext.Current, which the feeds read. The current site
        // is chosen by URL, and First throws if no site matches.
        SPContext.Current = new SPContext(new SPSite(root), webs.First(w => w.ServerRelativeUrl == currentUrl));
        UnlockedPart part = new UnlockedPart() { DisplayType = display, SiteType = CaltaLio.SiteTypeEnum.All };
        new Page().Controls.Add(part);
        return part;
    }

    static ToolPart Pane(CaltaLio part)
    {
        ToolPane toolPane = new ToolPane() { SelectedWebPart = part };
        new Page() { EnableEventValidation = false }.Controls.Add(toolPane);
        // Index 0 is the standard pane, as the GetToolParts test checks; index 1 is the part's
        // own.
        ToolPart pane = part.GetToolParts()[1];
        toolPane.Controls.Add(pane);
        // FindControl makes the pane create its child fields, which must exist before they are
        // looked up or posted to.
        pane.FindControl("");
        return pane;
    }

    [Fact]
    public void OnAPageThePartShowsTheLicenceMessageAndNoSite()
    {
        // Called only to set SPContext.Current. The plain CaltaLio below goes through the licence
        // check, which refuses here, so the message replaces every link.
        Part("/", Display.Links);
        CaltaLio part = new CaltaLio();
        new Page().Controls.Add(part);
        part.FindControl("");
        string html = Render(part);
        Assert.Contains("<strong><u>Your trial license has expired.</u>", html);
        Assert.DoesNotContain("href", html);
    }

    [Fact]
    public void LinksListTheSitesInFeedOrderIndentedOnlyWithIndent()
    {
        UnlockedPart part = Part("/", Display.Links);
        part.IndentStr = "FourSpaces";
        string html = part.Build();
        // Depth first from Home: Alpha, then its sub-site R&D, then Delta, then Gamma. R&D is at
        // level 2, so it gets two indents, and its title is escaped to R&amp;D.
        Assert.Equal(new[] { "/", "/a", "/a/b", "/a/b/d", "/c" }, Matches(html, "href=\"([^\"]*)\""));
        Assert.Contains(">" + Indent + Indent + "R&amp;D</a>", html);
        part = Part("/", Display.Links);
        part.IndentStr = "None";
        Assert.Contains(">R&amp;D</a>", part.Build());
    }

    [Fact]
    public void DropDownHasABlankFirstOptionThenOneOptionASite()
    {
        UnlockedPart part = Part("/", Display.DropDown);
        part.IndentStr = "FourSpaces";
        string html = part.Build();
        // The blank option has an empty value and comes first. Alpha is at level 1, so its text
        // carries one indent.
        Assert.Equal(new[] { "", "/", "/a", "/a/b", "/a/b/d", "/c" }, Matches(html, "<option value=\"([^\"]*)\""));
        Assert.Contains(">" + Indent + "Alpha</option>", html);
    }

    [Fact]
    public void ButtonsHoldEachSitesUrlAndAreNeverIndented()
    {
        UnlockedPart part = Part("/", Display.Buttons);
        part.IndentStr = "FourSpaces";
        string html = part.Build();
        // Each button carries its URL in data-url, and its label is the bare escaped title.
        Assert.Equal(new[] { "/", "/a", "/a/b", "/a/b/d", "/c" }, Matches(html, "data-url=\"([^\"]*)\""));
        Assert.Contains("value=\"R&amp;D\"", html);
    }

    static string Describe(TreeNodeCollection nodes)
    {
        // Lists each node's text with its children in brackets: Alpha holding R&D holding Delta,
        // then Gamma, gives "Alpha(R&D(Delta)) Gamma".
        return string.Join(" ", nodes.Cast<TreeNode>().Select(n => n.Text + (n.ChildNodes.Count > 0 ? "(" + Describe(n.ChildNodes) + ")" : "")));
    }

    [Theory]
    [InlineData(CaltaLio.IconTypeEnum.Standard, "/_layouts/images/folder.gif")]
    [InlineData(CaltaLio.IconTypeEnum.Custom, "/icons/site.png")]
    public void TreeNestsEachSiteUnderItsParentInFeedOrderWithTheIcon(CaltaLio.IconTypeEnum icon, string image)
    {
        // Without Home, its sub-sites stand at the top level.
        UnlockedPart part = Part("/", Display.Tree);
        // With Home current and left out, Alpha and Gamma still list "/" as ParentUrl, and the
        // test expects them at the top level.
        part.ExcludeThis = true;
        part.IconType = icon;
        part.CustomSiteIcon = "/icons/site.png";
        Assert.Contains("href=\"/a/b/d\"", part.Build());
        TreeView tree = (TreeView)part.Controls[0];
        Assert.Equal("Alpha(R&D(Delta)) Gamma", Describe(tree.Nodes));
        // Mono's TreeView does not render NodeStyle.ImageUrl, so the style itself is checked.
        Assert.Equal(image, tree.NodeStyle.ImageUrl);
    }

    [Fact]
    public void CustomUsesThePartsOwnXsltAndAnEmptyOneThrows()
    {
        UnlockedPart part = Part("/", Display.Custom);
        // The feed has five rows with Home included, so count(/rowset/row) gives 5.
        part.CustomXSLT = "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:template match='/'><b><xsl:value-of select='count(/rowset/row)' /> sites</b></xsl:template></xsl:stylesheet>";
        Assert.Contains("<b>5 sites</b>", part.Build());
        part = Part("/", Display.Custom);
        part.CustomXSLT = "";
        // An empty stylesheet fails to load in Transform, and the test expects Build to pass that
        // failure on.
        Assert.ThrowsAny<Exception>(() => part.Build());
    }

    static string[] Urls(string currentUrl, CaltaLio.SiteTypeEnum siteType, bool excludeThis, string maxDepth)
    {
        UnlockedPart part = Part(currentUrl, Display.Links);
        part.SiteType = siteType;
        part.ExcludeThis = excludeThis;
        part.MaxDepth = maxDepth;
        return Matches(part.Build(), "href=\"([^\"]*)\"");
    }

    [Fact]
    public void FeedsFollowSiteTypeExcludeThisAndMaximumDepth()
    {
        // Children starts at Alpha: Alpha, R&D, Delta.
        Assert.Equal(new[] { "/a", "/a/b", "/a/b/d" }, Urls("/a", CaltaLio.SiteTypeEnum.Children, false, null));
        // All with ExcludeThis drops only Alpha's own row and keeps its sub-sites.
        Assert.Equal(new[] { "/", "/a/b", "/a/b/d", "/c" }, Urls("/a", CaltaLio.SiteTypeEnum.All, true, null));
        // Depth 1 stops at level 1, so Delta at level 2 is left out.
        Assert.Equal(new[] { "/a", "/a/b" }, Urls("/a", CaltaLio.SiteTypeEnum.Children, false, "1"));
        // A depth that is not a number is expected to give the same list as no limit.
        Assert.Equal(new[] { "/", "/a", "/a/b", "/a/b/d", "/c" }, Urls("/a", CaltaLio.SiteTypeEnum.All, false, "three"));
    }

    [Fact]
    public void GetToolPartsGivesTheStandardPaneThenThisPartsOwn()
    {
        ToolPart[] panes = new CaltaLio().GetToolParts();
        Assert.Equal(2, panes.Length);
        Assert.IsType<WebPartToolPart>(panes[0]);
        Assert.Equal("GalvoRixActiveHierarchyToolPart", panes[1].GetType().Name);
    }

    [Fact]
    public void ThePaneShowsThePartsCurrentValues()
    {
        ToolPart pane = Pane(new CaltaLio() { DisplayType = Display.Tree, SiteType = CaltaLio.SiteTypeEnum.All, IconType = CaltaLio.IconTypeEnum.Custom, MaxDepth = "2" });
        Assert.Equal("Tree", ((RadioButtonList)pane.FindControl("ctlDisplayType")).SelectedValue);
        Assert.Equal("All", ((RadioButtonList)pane.FindControl("ctlSiteType")).SelectedValue);
        // IndentStr was not set, and the pane is expected to select None.
        Assert.Equal("None", ((RadioButtonList)pane.FindControl("ctlIndentStr")).SelectedValue);
        Assert.Equal("2", ((TextBox)pane.FindControl("ctlMaxDepth")).Text);
        string html = Render(pane);
        Assert.Contains("<div id='ctlIconType_Div'>", html);
        // Inside the attribute, the quotes of the click handler's argument are encoded as &#39;.
        Assert.Contains("value=\"Custom\" checked=\"checked\" onclick=\"OnClickIconType(&#39;Custom&#39;)\"", html);
        Assert.Contains("OnClickDisplayType('Tree');", html);
    }

    [Fact]
    public void ApplyChangesStoresThePostedValues()
    {
        CaltaLio part = new CaltaLio();
        ToolPart pane = Pane(part);
        NameValueCollection form = new NameValueCollection();
        // Each value goes in under the control's UniqueID and is loaded through LoadPostData, as
        // the host does before ApplyChanges.
        foreach (string[] field in new[] { new[] { "ctlDisplayType", "DropDown" }, new[] { "ctlSiteType", "All" }, new[] { "ctlIndentStr", "FourSpaces" }, new[] { "ctlIconType", "Standard" }, new[] { "ctlMaxDepth", "3" }, new[] { "ctlCustomSiteIcon", "" } })
        {
            Control control = pane.FindControl(field[0]);
            form[control.UniqueID] = field[1];
            ((IPostBackDataHandler)control).LoadPostData(control.UniqueID, form);
        }
        // The exclude box is found as the pane's only direct CheckBox child and is ticked directly
        // rather than posted.
        pane.Controls.OfType<CheckBox>().Single().Checked = true;
        pane.ApplyChanges();
        Assert.Equal(Display.DropDown, part.DisplayType);
        Assert.Equal(CaltaLio.SiteTypeEnum.All, part.SiteType);
        Assert.Equal("FourSpaces", part.IndentStr);
        Assert.Equal(CaltaLio.IconTypeEnum.Standard, part.IconType);
        Assert.Equal("3", part.MaxDepth);
        Assert.True(part.ExcludeThis);
        // The posted icon path is empty, and the stored path is expected to be the standard folder
        // image.
        Assert.Equal("/_layouts/images/folder.gif", part.CustomSiteIcon);
    }
}
