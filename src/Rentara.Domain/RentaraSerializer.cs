/*
 * Converts objects to and from XML with XmlSerializer, routing every path through an XmlDocument
 * and a memory stream. Clone relies on this round trip, while CopyObj copies same-named public
 * properties by reflection between two possibly different types.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Reflection;

namespace Rentara.Domain
{
    /// <summary>
    /// Serializer.
    /// </summary>
    public static class RentaraSerializer
    {
        //
        // To and from Xml Methods
        //
        #region From Xml String
        public static T FromXml<T>(string s)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(s);
            return FromXml<T>(doc);
        }

        public static String ToXmlString<T>(T obj)
        {
            return ToXml<T>(obj).InnerXml;
        }

        public static String ToXmlStringTry<T>(T obj)
        {
            try
            {
                return ToXmlString<T>(obj);
            }
            catch (Exception ex)
            {
                // Returns the exception message in place of XML, so both outcomes come back as the
                // same type.
                return ex.Message;
            }
        }
        #endregion

        #region From Xml Docs
        public static T FromXml<T>( XmlDocument doc)
        {
            MemoryStream ms = new MemoryStream();
            doc.Save(ms);
            ms.Seek(0, SeekOrigin.Begin);
            XmlTextReader reader = new XmlTextReader(ms);
            // Keeps the reader from resolving external resources such as DTDs.
            reader.XmlResolver = null;
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            T retVal = (T)serializer.Deserialize(reader);
            reader.Close();
            return retVal;
        }

        public static XmlDocument ToXml<T>(T obj)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            MemoryStream ms = new MemoryStream();
            serializer.Serialize(ms, obj);
            XmlDocument doc = new XmlDocument();
            ms.Seek(0, SeekOrigin.Begin);
            doc.Load(ms);
            ms.Close();
            return doc;
        } 
        #endregion

        public static T Clone<T>(T obj)
        {
            // Only state XmlSerializer writes and reads back survives the round trip; private
            // fields are not carried over.
            return FromXml<T>(ToXml<T>(obj));
        }
        public static U CopyObj<T, U>(T fromObj, U toObj)
        {
            Type fromType = typeof(T);
            Type toType = typeof(U);
            foreach (PropertyInfo fromProp in fromType.GetProperties())
            {
                // Looked up on the static type U under the same, case-sensitive name; missing
                // targets are skipped.
                PropertyInfo toProp = toType.GetProperty(fromProp.Name);
                if (toProp == null)
                {
                    continue;
                }

                // GetSetMethod() finds public setters only, so targets with a non-public setter or
                // none are left alone.
                if (toProp.GetSetMethod() != null)
                {
                    try
                    {
                        // Any failure, such as a type mismatch between the two properties, is
                        // swallowed and that property keeps its value.
                        toProp.SetValue(toObj, fromProp.GetValue(fromObj, null), null);
                    }
                    catch
                    {

                    }
                }
            }
            return toObj;
        }
    }
}
