/*
 * Gives a type T file-based XML persistence through XmlSerializer: a static load that reports
 * success instead of throwing, and a save of the current instance as indented UTF-8.
 */
using System.Text;
using System.IO;
using System.Xml.Serialization;
using System.Xml;

namespace Rentara.Domain
{
    public class NBSerializeableObject<T>
    {
		public static bool LoadFromFile(string filename, out T result)
        {
            bool wasLoaded = false;
            result = default(T);
            if (File.Exists(filename))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                XmlTextReader reader = new XmlTextReader(filename);
                reader.XmlResolver = null;
				try
				{
					// Any deserialization failure is swallowed; like a missing file, it yields
					// false with result left at default(T).
					result = (T)serializer.Deserialize(reader);
					wasLoaded = true;
				}
				catch
				{
				}
				finally
				{
					reader.Close();
				}
            }
            return wasLoaded;
        }

        public void SaveToFile(string filename)
        {
            // The serializer is built for T but given this, so the instance must itself be a T, as
            // with class Settings : NBSettingsBase<Settings>.
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (XmlTextWriter writer = new XmlTextWriter(filename, Encoding.UTF8))
            {
                writer.Formatting = Formatting.Indented;
                var emptyNamespaces = new XmlSerializerNamespaces();
                // An empty prefix mapped to an empty namespace keeps the xsi and xsd declarations
                // off the root element.
                emptyNamespaces.Add("", "");
                serializer.Serialize(writer, this, emptyNamespaces);
                writer.Flush();
                writer.Close();
            }
        }
    }
}
