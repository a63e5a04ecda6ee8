/*
 * Reads and writes a sorted dictionary as XML Item elements, each with a Key and a Value
 * serialized by XmlSerializer for their own types. ReadXml expects the reader on the dictionary's
 * own element and consumes through its end tag. WriteXml writes only the items and leaves the
 * enclosing element to the caller.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace CTI32NetLib
{
    /***
    <?xml version="1.0" encoding="utf-8"?>
    <VapMap xmlns:xsd="http://www.w3.org/2001/XMLSchema" xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance">
      <SortedDictionary>
        <Item>
          <Key>default</Key>
          <Value>default</Value>
        </Item>
        <Item>
          <Key>0</Key>
          <Value>01.WAV</Value>
        </Item>
        <Item>
          <Key>1</Key>
          <Value>02.WAV</Value>
        </Item>
        <Item>
   ...
      </SortedDictionary>
    </VapMap>
    ***/
    [XmlRoot("SortedDictionary")]
    class SerializableSortedDictionary<TKey, TValue> : SortedDictionary<TKey, TValue>, IXmlSerializable
    {
        public SerializableSortedDictionary() : base() { }
        /// <summary>
        /// The comparer sets key equality and order. With a case-insensitive comparer, "A" and "a"
        /// are the same key.
        /// </summary>
        public SerializableSortedDictionary(IComparer<TKey> comparer) : base(comparer) { }

        public XmlSchema GetSchema()
        {
            return null;
        }
        public void ReadXml(XmlReader reader)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();
            // An empty element such as <SortedDictionary/> has no end tag, so reading stops right
            // after it.
            if (wasEmpty)
                return;

            while (reader.NodeType != XmlNodeType.EndElement)
            {
                // Add throws on a key that is already present under the dictionary's comparer, so
                // a file with duplicate keys fails to load.
                reader.ReadStartElement("Item");

                reader.ReadStartElement("Key");
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("Value");
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                this.Add(key, value);

                reader.ReadEndElement();
                // MoveToContent skips whitespace between items, so the end-tag check sees either
                // the next Item or the closing tag.
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            foreach (TKey key in this.Keys)
            {
                // Keys come out in sorted order, with each Item on its own line.
                writer.WriteWhitespace(" ");
                writer.WriteStartElement("Item");

                writer.WriteStartElement("Key");
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();

                writer.WriteStartElement("Value");
                TValue value = this[key];
                valueSerializer.Serialize(writer, value);
                writer.WriteEndElement();

                writer.WriteEndElement();
                writer.WriteWhitespace("\r\n");
            }
        }
    }
}
