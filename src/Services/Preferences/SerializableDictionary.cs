/*
 * A dictionary keyed by strings, compared without regard to case under invariant-culture rules, so
 * "Abc" and "ABC" name one entry. It can be written to and read back from XML. Each entry becomes
 * an item element holding a key element, with the serialized string, and a value element, with the
 * serialized item. ReadXml expects the same layout inside the wrapping element and adds the
 * entries it reads to the existing contents.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Act.WebAPI.Contracts;

namespace Act.Outlook.API.Services.Preferences
{
    public class SerializableDictionary<TItem> : Dictionary<string, TItem>, IXmlSerializable
    {
        public SerializableDictionary() : base(StringComparer.InvariantCultureIgnoreCase)
        {
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(string));
            XmlSerializer itemSerializer = new XmlSerializer(typeof(Preference));

            // An empty wrapper such as <Preferences/> has no end tag, so after reading past it the
            // method returns with nothing added.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();

            if (wasEmpty)
                return;

            // The loop stops at the wrapper's end tag. MoveToContent below skips whitespace
            // between items so this check sees the next element.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");

                reader.ReadStartElement("key");
                string key = (string)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("value");
                var source = itemSerializer.Deserialize(reader);
                reader.ReadEndElement();

                // Entries whose value deserializes to null are dropped, not stored.
                if (source != null)
                {
                    TItem value = (TItem)source;

                    // Add throws on a key already present, including one that differs only in
                    // case.
                    Add(key, value);
                }

                reader.ReadEndElement();
                reader.MoveToContent();
            }

            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(string));
            XmlSerializer itemSerializer = new XmlSerializer(typeof(TItem));

            foreach (string key in Keys)
            {
                writer.WriteStartElement(@"item");
                writer.WriteStartElement(@"key");
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();
                writer.WriteStartElement(@"value");
                itemSerializer.Serialize(writer, this[key]);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }
    }
}
