/*
 * Three review states, serialized to and from XML under the lowercase names shown.
 */
using System.Xml.Serialization;

namespace EditVoicepack
{
    public enum States
    {
        [XmlEnum("pending")]
        Pending = 0,
        [XmlEnum("approved")]
        Approved = 1,
        [XmlEnum("rejected")]
        Rejected = 2,
    }
}
