/*
 * Keeps one text per language and resolves it with an English fallback. NBMultilingual stores
 * NBMultilingualText entries in a lazily created NBMultilingualTextList and serves them through a
 * string indexer that trims and lowercases the language key and caches each resolved answer. Only
 * the indexer setter and the Localization setter empty that cache; adding or editing list entries
 * directly leaves earlier answers in place. ToString and Preferred build on the indexer, using the
 * current culture's two-letter code when no usable language is given.
 */
using System;

using System.Collections.Generic;
using System.Globalization;

namespace Rentara.Domain
{
    [Serializable]
    public class NBMultilingualText
    {
        private string m_language = "";
        private string m_text = "";

        public string Language
        {
            get
            {
                return m_language;
            }
            set
            {
                m_language = value;
            }
        }

        public string Text
        {
            get
            {
                return m_text;
            }
            set
            {
                m_text = value;
            }
        }

        public NBMultilingualText() : this(string.Empty, string.Empty)
        {
        }

        public NBMultilingualText(string language, string text)
        {
            Language = language;
            Text = text;
        }

    }

    [Serializable]
    public class NBMultilingualTextList : List<NBMultilingualText>
    {
        /// <summary>
        /// Exact, case-sensitive comparison, unlike the indexer, so "EN" is not found when the
        /// entry is stored as "en".
        /// </summary>
        public bool HasLanguage(String language)
        {
            foreach (NBMultilingualText item in this)
            {
                if (item.Language == language)
                    return true;
            }
            return false;
        }
    }

    [Serializable]
    public class NBMultilingual
    {
        /// <summary>
        /// Maps each normalized language key to the text the getter resolved for it, fallback
        /// results included.
        /// </summary>
        private Dictionary<String, String> m_textCache = new Dictionary<String, String>();

        private NBMultilingualTextList m_localization = null;
        public string this[string language]
        {
            get
            {
                String retval = null;

                if (language == null) language = "";
                language = language.Trim().ToLower();
                if (m_textCache.ContainsKey(language))
                {
                    retval = m_textCache[language];
                }
                else
                {
                    String placeholder = "";
                    String defaultLang = "en";
                    // No break, so with duplicate entries for a language the last one wins.
                    foreach (NBMultilingualText mlText in this.Localization)
                    {
                        if (String.Compare(language, mlText.Language, true) == 0)
                        {
                           retval = mlText.Text;
                        }
                        else if (String.Compare(defaultLang, mlText.Language, true) == 0)
                            placeholder = mlText.Text;
                    }

                    // Example: entries en "Hello" and de ""; this[" DE"] normalizes to "de",
                    // matches the empty German text, falls back to "Hello" and caches it under
                    // "de". With no en entry the result is "", never null.
                    if (string.IsNullOrEmpty(retval))
                        retval = placeholder;
                    if (!m_textCache.ContainsKey(language))
                        m_textCache.Add(language, retval);
                }

                return retval;
            }

            set
            {
                bool matched = false;
                if (language == null) language = "";
                language = language.Trim().ToLower();
                m_textCache.Clear();   // other languages may have fallen back to this text

                foreach (NBMultilingualText mlText in this.Localization)
                {
                    if (String.Compare(language, mlText.Language, true) == 0)
                    {
                        mlText.Text = value;
                        matched = true;
                        break;
                    }
                }

                // No entry matched, so a new one is added under the normalized key, for example
                // "fr" for " FR ".
                if (!matched)
                    this.Localization.Add(new NBMultilingualText() {
                        Language = language, Text = value });
            }
        }

        public NBMultilingualTextList Localization
        {
            get
            {
                // Created on first read, so the indexer never iterates a null list.
                if (m_localization == null)
                    m_localization = new NBMultilingualTextList();
                return m_localization;
            }
            set
            {
                m_localization = value;
                m_textCache.Clear();
            }
        }

        public override string ToString()
        {
            // Uses the current culture, not the UI culture, so under de-DE this reads this["de"].
            String language = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            return this[language];
        }

        public String Preferred(params string[] languages)
        {
            String retval = "";
            foreach (string item in languages)
            {
                string lang = item;
                // A null or empty entry stands for the current culture's language.
                if (string.IsNullOrEmpty(lang))
                    lang = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                // Languages are tried in the order given and the first present one with non-empty
                // text wins; Preferred("fr", "de") with no fr entry and de "Hallo" returns
                // "Hallo".
                if (this.Localization.HasLanguage(lang))
                    if (!string.IsNullOrEmpty(this[lang]))
                        return this[lang];
            }
            // No preferred language gave text, so it falls back to the current culture with its
            // English fallback, then to the first entry whose text is not blank.
            retval = ToString();
            if(string.IsNullOrEmpty(retval.Trim()))
            {
                foreach (NBMultilingualText mlText in this.Localization)
                {
                    if (!string.IsNullOrEmpty(mlText.Text.Trim()))
                    {
                        retval = mlText.Text;
                        break;
                    }
                }
            }
            return retval;
        }

    }
}
