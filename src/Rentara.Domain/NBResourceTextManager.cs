/*
 * Reads string resources for one resource class from the ASP.NET global resources in a single
 * culture, remembering every lookup and HTML-encoding the result unless HtmlEncode is turned off.
 * The culture is settled on first use: the constructor's language if it names a known culture,
 * otherwise the current UI culture. PreCache fills the memory ahead of use by reading keys through
 * the indexer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web;

namespace Rentara.Domain
{
    public class NBResourceTextManager
    {
        private readonly String classKey = "";
        private Boolean m_htmlEncode = true;

        private readonly String _language = null;
        private CultureInfo _culture = null;
        protected CultureInfo Culture
        {
            get
            {
                // A language that fails to parse is ignored in favour of CurrentUICulture; the
                // choice then holds for the instance's lifetime, even if the thread's culture
                // changes later.
                if(_culture==null)
                {
                    if (_language != null)
                    {
                        try
                        {
                            _culture = CultureInfo.GetCultureInfo(_language);
                        }
                        catch
                        {
                        }
                    }
                    if (_culture == null)
                        _culture = CultureInfo.CurrentUICulture;
                }
                return _culture;
            }
        }
        /// <summary>
        /// Holds raw, unencoded texts keyed by resource key and culture name, for example
        /// "Title-de-DE".
        /// </summary>
        private Dictionary<String, String> localCache = new Dictionary<String, String>();

        public NBResourceTextManager(String classKey)
        {
            this.classKey = classKey;
        }
        public NBResourceTextManager(String classKey, String language)
        {
            this.classKey = classKey;
            this._language = language;
        }
        public void PreCache(params string[] resourceKeys)
         {
            if (resourceKeys != null)
            {
                foreach (var item in resourceKeys)
                {
                    // Reading through the indexer is what stores the value; the result itself is
                    // not needed.
                    String test = this[item];
                }
            }
         }
        public Boolean HtmlEncode
        {
            get
            {
                return m_htmlEncode;
            }
            set
            {
                m_htmlEncode = value;
            }
        }
        public String this[String resourceKey]
        {
            get
            {
                String retval = "";
                if (!String.IsNullOrEmpty(resourceKey))
                {
                    String localKey = String.Format("{0}-{1}", resourceKey, Culture.Name);
                    if (!localCache.ContainsKey(localKey))
                    {
                        try
                        {
                            try
                            {
                                retval = HttpContext.GetGlobalResourceObject(classKey, resourceKey, Culture) as String;
                            }
                            catch
                            {
                                // If the culture-specific lookup throws, it is retried without a
                                // culture; an exception there too leaves the empty string.
                                retval = HttpContext.GetGlobalResourceObject(classKey, resourceKey) as String;
                            }
                        }
                        catch
                        {
                        }

                        // A missing resource is cached as an empty string, so it is not looked up
                        // again.
                        if (retval == null)
                            retval = "";
                        localCache.Add(localKey, retval);
                    }
                    else
                        retval = localCache[localKey];

                }

                // Encoding is applied on every read, so switching HtmlEncode also changes how
                // already cached texts come back; a null or empty key yields an empty string.
                if(HtmlEncode)
                    return HttpUtility.HtmlEncode(retval);
                else
                    return retval;
            }
        }

    }
}
