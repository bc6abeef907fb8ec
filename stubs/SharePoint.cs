// A plain stand-in for SharePoint, the host that loads this web part, which can't be had here and
// is not rebuilt. It holds only the members that src/ and the example call: the web part and tool
// pane classes, their storage attributes, and a site collection that the host (the example, or a
// test) builds itself and sets as SPContext.Current.
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint
{
    public class SPContext
    {
        public SPContext(SPSite site, SPWeb web)
        {
            Site = site;
            Web = web;
        }

        public static SPContext Current { get; set; }
        public SPSite Site { get; private set; }
        public SPWeb Web { get; private set; }
    }

    public class SPSite
    {
        public SPSite(SPWeb rootWeb)
        {
            RootWeb = rootWeb;
        }

        public SPWeb RootWeb { get; private set; }
        public string ServerRelativeUrl { get { return RootWeb.ServerRelativeUrl; } }
    }

    public class SPWeb
    {
        /// <summary>
        /// A site below parentWeb (null for the root site), added after its existing sub-sites.
        /// </summary>
        public SPWeb(SPWeb parentWeb, string title, string serverRelativeUrl)
        {
            ParentWeb = parentWeb;
            Title = title;
            ServerRelativeUrl = serverRelativeUrl;
            Webs = new List<SPWeb>();
            if (parentWeb != null)
                parentWeb.Webs.Add(this);
        }

        public string Title { get; private set; }
        public string ServerRelativeUrl { get; private set; }
        public SPWeb ParentWeb { get; private set; }
        public List<SPWeb> Webs { get; private set; }
    }
}

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUtility
    {
        public static string GetServerRelativeUrlFromPrefixedUrl(string url)
        {
            if (url.StartsWith("~sitecollection", StringComparison.OrdinalIgnoreCase))
                return SPContext.Current.Site.ServerRelativeUrl + url.Substring("~sitecollection".Length);
            if (url.StartsWith("~site", StringComparison.OrdinalIgnoreCase))
                return SPContext.Current.Web.ServerRelativeUrl + url.Substring("~site".Length);
            return url;
        }
    }
}

namespace Microsoft.SharePoint.WebPartPages
{
    public enum Storage { None, Personal, Shared }

    [AttributeUsage(AttributeTargets.Property)]
    public class WebPartStorageAttribute : Attribute
    {
        public WebPartStorageAttribute(Storage storage)
        {
            Storage = storage;
        }

        public Storage Storage { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class FriendlyNameAttribute : Attribute
    {
        public FriendlyNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class WebPart : WebControl
    {
        public virtual ToolPart[] GetToolParts()
        {
            return new ToolPart[] { new WebPartToolPart() };
        }
    }

    public class ToolPane : Control
    {
        public WebPart SelectedWebPart { get; set; }
    }

    public class ToolPart : WebControl
    {
        public string Title { get; set; }
        public ToolPane ParentToolPane { get { return Parent as ToolPane; } }

        /// <summary>
        /// Called by the host when Apply or OK is pressed, after the posted values are loaded.
        /// </summary>
        public virtual void ApplyChanges()
        {
        }
    }

    public class WebPartToolPart : ToolPart
    {
    }
}
