using System.IO;
using System.Security;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace GalvoRix
{
    /// <summary>
    /// Reads the site collection into the feed that CaltaLio's stylesheets read, and applies them.
    /// </summary>
    public class ArkContext
    {
        public static readonly ArkContext Instance = new ArkContext();

        /// <summary>
        /// The current site and the sites below it.
        /// </summary>
        public string GetChildSiteListFeed(bool includeThis, int maxDepth, string indent)
        {
            return GetSiteListFeed(SPContext.Current.Web, includeThis, maxDepth, indent);
        }

        /// <summary>
        /// Every site of the site collection, from its root site down.
        /// </summary>
        public string GetAllSiteListFeed(bool includeThis, int maxDepth, string indent)
        {
            return GetSiteListFeed(SPContext.Current.Site.RootWeb, includeThis, maxDepth, indent);
        }

        /// <summary>
        /// One row per site, depth first. includeThis false leaves out the current site's own row
        /// but keeps the sites below it. maxDepth 0 means no limit.
        /// </summary>
        private string GetSiteListFeed(SPWeb start, bool includeThis, int maxDepth, string indent)
        {
            StringBuilder sb = new StringBuilder("<rowset>");
            AddRows(sb, start, 0, includeThis, maxDepth, indent);
            return sb.Append("</rowset>").ToString();
        }

        private void AddRows(StringBuilder sb, SPWeb web, int level, bool includeThis, int maxDepth, string indent)
        {
            if (includeThis || web != SPContext.Current.Web)
            {
                // indent is markup and goes in as it is; titles and URLs are escaped.
                sb.Append("<row><fields><field name='Url'>").Append(SecurityElement.Escape(web.ServerRelativeUrl));
                sb.Append("</field><field name='Title'>");
                for (int i = 0; i < level; i++)
                    sb.Append(indent);
                sb.Append(SecurityElement.Escape(web.Title)).Append("</field><field name='ParentUrl'>");
                sb.Append(web.ParentWeb == null ? "" : SecurityElement.Escape(web.ParentWeb.ServerRelativeUrl));
                sb.Append("</field></fields></row>");
            }
            if (maxDepth > 0 && level >= maxDepth)
                return;
            foreach (SPWeb child in web.Webs)
            {
                AddRows(sb, child, level + 1, includeThis, maxDepth, indent);
            }
        }

        /// <summary>
        /// Applies an XSLT 1.0 stylesheet and returns the output as markup, without an XML
        /// declaration. A stylesheet that does not load throws.
        /// </summary>
        public string Transform(string xml, string xslt)
        {
            XslCompiledTransform transform = new XslCompiledTransform();
            transform.Load(XmlReader.Create(new StringReader(xslt)));
            XmlWriterSettings settings = transform.OutputSettings.Clone();
            settings.OmitXmlDeclaration = true;
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            StringWriter output = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(output, settings))
            {
                transform.Transform(XmlReader.Create(new StringReader(xml)), writer);
            }
            return output.ToString();
        }

        /// <summary>
        /// A parsed field's value with its root tokens, such as ~sitecollection, resolved. Null or
        /// empty comes back as it is.
        /// </summary>
        public string GetTransformedRoot(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            return SPUtility.GetServerRelativeUrlFromPrefixedUrl(value);
        }
    }
}
