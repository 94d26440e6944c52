/*
 * An Update holds a script and its run frequency from XML, plus runtime counters that are never
 * serialized. XmlTools adds extension methods that turn any object into an XML string and back
 * with XmlSerializer.
 */
using TormeLia.Helpers;
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace TormeLia.SaitekPanels.XmlConfiguration
{
    [XmlRoot(ElementName = "Update")]
    public class Update : IEquatable<Update>
    {
        [XmlElement(ElementName = "Script")]
        public String Script;

        [XmlElement(ElementName = "Frequency")]
        public Double Frequency;

        /// <summary>
        /// Set per instance, and Equals compares only this value, so a clone never equals its
        /// source.
        /// </summary>
        [XmlIgnore]
        public Guid editorGuid = Guid.NewGuid();


        [XmlIgnore]
        public Int64 firestart = 0;

        [XmlIgnore]
        public UInt64 firecount = 0;

        [XmlIgnore]
        public Int64 firenext = 0;

        public bool Equals(Update other)
        {
            return this.editorGuid.Equals(other.editorGuid);
        }

        /// <summary>
        /// Only Script and Frequency are copied, so the fire counters start again from 0.
        /// </summary>
        public Update Clone()
        {
            return new Update()
            {
                Script = this.Script,
                Frequency = this.Frequency
            };
        }
    }

    public static class XmlTools
    {
        public static String XmlSerialize<T>(this T toSerialize)
        {
            // Uses the runtime type, so a derived object is written as itself; a null argument
            // throws at GetType.
            var xmlSerializer = new XmlSerializer(toSerialize.GetType());
            using (var textWriter = new StringWriter())
            {
                xmlSerializer.Serialize(textWriter, toSerialize);
                return textWriter.ToString();
            }
        }

        //Here's a function to deserialize from Xml string to object:
        public static T XmlDeserialize<T>(this string toDeserialize)
        {
            // The text must match the root element that T expects, or Deserialize throws
            // InvalidOperationException.
            var xmlSerializer = new XmlSerializer(typeof(T));
            using (var textReader = new StringReader(toDeserialize))
            {
                return (T)xmlSerializer.Deserialize(textReader);
            }
        }

    }
}
