/*
 * Mutable key-value struct; XmlType makes each serialized instance a "Setting" element.
 */
using System;
using System.Xml.Serialization;

namespace Act.Outlook.API.Services
{
    [Serializable]
    [XmlType(TypeName = "Setting")]
    public struct KeyValuePair<TK, TV>
    {
        public TK Key   { get; set; }
        public TV Value { get; set; }
    }
}
