/*
 * Extends the site map node with page, version, parent, sort and file fields held in plain backing
 * fields, and builds a link carrying the page and version ids as query parameters. Both
 * constructors take the page id from the node key.
 */
using System;
using System.Web;

namespace Rentara.Domain
{
    /// <summary>
    /// An extension of the SiteMapNode class to avoid the constant hash lookups that SiteMapNode uses
    /// </summary>
    public class NBSiteMapNode : SiteMapNode
    {
        #region Private variables
        private int m_pageId;
        private int m_versionId;
        private int m_parentId;
        private int m_sortOrder;
        private string m_fileName;
        private string m_menuImageUrl;
        #endregion

        #region Getters and Setters
        public int PageId { get { return m_pageId; } set { m_pageId = value; } }
        public int VersionId { get { return m_versionId; } set { m_versionId = value; } }
        public int ParentId { get { return m_parentId; } set { m_parentId = value; } }
        public int SortOrder { get { return m_sortOrder; } set { m_sortOrder = value; } }
        public string FileName { get { return m_fileName; } set { m_fileName = value; } }
        public string MenuImageUrl { get { return m_menuImageUrl; } set { m_menuImageUrl = value; } }
        public string UrlWithInfo
        {
            get
            { 
                // A '?' in the file name after its first character switches to '&', so
                // "page.aspx?x=1" with PageId 7 and VersionId 2 gives
                // "page.aspx?x=1&pageId=7&versionId=2"; a null FileName yields a link starting
                // with "?".
                string separator = "?";
                string url = FileName ?? "";
                if( url.IndexOf('?') > 0 ) separator = "&";
                return FileName + separator + "pageId=" + PageId.ToString() + "&versionId=" + VersionId.ToString();
            }  
        }
        #endregion

        #region Constructor
        public NBSiteMapNode(SiteMapProvider smProvider, string key) : base(smProvider, key) 
        {
            // The key has to be a decimal integer string, since Convert.ToInt32 throws on anything
            // else.
            m_pageId = Convert.ToInt32(key);
        }
        public NBSiteMapNode(SiteMapProvider smProvider, string key, string url, string title, string description) : base(smProvider, key, url, title, description) 
        {
            m_pageId = Convert.ToInt32(key);
        }
        #endregion

    }
}
