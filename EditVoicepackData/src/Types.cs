/*
 * Three kinds of change, serialized to and from XML under the lowercase names shown.
 */
using System.Xml.Serialization;

namespace EditVoicepack
{
    public enum Types
    {
        [XmlEnum("new")]
        New = 0,
        [XmlEnum("update")]
        Update = 1,
        [XmlEnum("delete")]
        Delete = 2,
    }
}
