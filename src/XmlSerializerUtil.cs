/*
 * Writes one object of type T to an XML file with XmlSerializer and reads it back. Serialize
 * overwrites any existing file and lets errors propagate. Deserialize returns default(T) for a
 * missing file or for any read or parse error.
 */
using System.IO;
using System.Xml.Serialization;

namespace Act.Outlook.API {
    public static class XmlSerializerUtil {

        public static void Serialize<T>(string filename, T obj) {
            var xmlSerializer = new XmlSerializer(typeof(T));
            using var tw = File.Create(filename);
            xmlSerializer.Serialize(tw, obj);
        }

        public static T Deserialize<T>(string filename) {
            if (!File.Exists(filename))
                return default(T);
            try {
                var xmlSerializer = new XmlSerializer(typeof(T));
                using var fs = new FileStream(filename, FileMode.Open);
                return (T)xmlSerializer.Deserialize(fs);
            }
            catch {
                return default(T);
            }
        }
    }
}
