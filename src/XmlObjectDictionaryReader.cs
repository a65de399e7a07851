/*
 * Builds the whole XElement tree from the object once, in the constructor, and then serves it
 * through XmlDictionaryReader by forwarding each overridden member to an XmlReader over that tree.
 * Values are copied into elements up front, so later changes to the source object are not seen,
 * and any conversion error is thrown by the constructor rather than by Read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;

namespace Nordetra.Parsing
{
    /// <summary>
    /// Reads an object as XML: a dictionary (such as an ExpandoObject) is an element with a child
    /// per key, in order, any other enumerable but a string an element with an Item child per
    /// entry, a DateTimeOffset its XML date, null an empty element and any other value its text.
    /// </summary>
    public class XmlObjectDictionaryReader : XmlDictionaryReader
    {
        /// <summary>
        /// Holds the only reader state; each override below returns its answer, so this reader's
        /// position is that of the inner one.
        /// </summary>
        private readonly XmlReader _reader;

        public XmlObjectDictionaryReader(object value)
        {
            // Keys become element names, so a key that is not a valid XML name, such as one with a
            // space, makes XElement throw here.
            _reader = toElement("Object", value).CreateReader();
        }

        private static XElement toElement(string name, object value)
        {
            var element = new XElement(name);
            // The dictionary test must come first: a dictionary is also IEnumerable and would
            // otherwise be written as Item elements holding key-value pairs.
            var dictionary = value as IDictionary<string, object>;
            var list = value as IEnumerable;
            if (dictionary != null)
            {
                foreach (var pair in dictionary)
                {
                    element.Add(toElement(pair.Key, pair.Value));
                }
            }
            else if (list != null && !(value is string))
            {
                // Strings are excluded above because they enumerate as chars and would give one
                // Item per character. Entries follow the same rules, so a list of dictionaries
                // gives Items with a child per key.
                foreach (var entry in list)
                {
                    element.Add(toElement("Item", entry));
                }
            }
            else if (value is DateTimeOffset)
            {
                // XmlConvert writes the XML date form with its offset, not the culture-style text
                // Convert.ToString would give.
                element.Value = XmlConvert.ToString((DateTimeOffset)value);
            }
            else if (value != null)
            {
                // Invariant culture keeps the text independent of the thread culture, so 1.5 stays
                // 1.5 rather than 1,5.
                element.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            // Null, an empty dictionary and an empty list all give the same empty element.
            return element;
        }

        public override int AttributeCount { get { return _reader.AttributeCount; } }
        public override string BaseURI { get { return _reader.BaseURI; } }
        public override int Depth { get { return _reader.Depth; } }
        public override bool EOF { get { return _reader.EOF; } }
        public override bool IsEmptyElement { get { return _reader.IsEmptyElement; } }
        public override string LocalName { get { return _reader.LocalName; } }
        public override string NamespaceURI { get { return _reader.NamespaceURI; } }
        public override XmlNameTable NameTable { get { return _reader.NameTable; } }
        public override XmlNodeType NodeType { get { return _reader.NodeType; } }
        public override string Prefix { get { return _reader.Prefix; } }
        public override ReadState ReadState { get { return _reader.ReadState; } }
        public override string Value { get { return _reader.Value; } }
        public override string GetAttribute(int i) { return _reader.GetAttribute(i); }
        public override string GetAttribute(string name) { return _reader.GetAttribute(name); }
        public override string GetAttribute(string name, string namespaceURI) { return _reader.GetAttribute(name, namespaceURI); }
        public override string LookupNamespace(string prefix) { return _reader.LookupNamespace(prefix); }
        public override bool MoveToAttribute(string name) { return _reader.MoveToAttribute(name); }
        public override bool MoveToAttribute(string name, string ns) { return _reader.MoveToAttribute(name, ns); }
        public override bool MoveToElement() { return _reader.MoveToElement(); }
        public override bool MoveToFirstAttribute() { return _reader.MoveToFirstAttribute(); }
        public override bool MoveToNextAttribute() { return _reader.MoveToNextAttribute(); }
        public override bool Read() { return _reader.Read(); }
        public override bool ReadAttributeValue() { return _reader.ReadAttributeValue(); }
        public override void ResolveEntity() { _reader.ResolveEntity(); }
    }
}
