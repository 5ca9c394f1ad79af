/*
 * Converts an object of type T to an XML string and back with XmlSerializer, building a new
 * serializer on each call; a string from ToXml can be given to FromXml of the same T.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.IO;


namespace CommunicationLibrary.Communication.Utils.XML
{
    public static class XML_WriterReader<T>
    {
        public static T FromXml(String xml)
        {
            using (StringReader stringReader = new StringReader(xml))
            {
                var serializer = new XmlSerializer(typeof(T));
                return (T)serializer.Deserialize(stringReader);
            }
        }

        public static String ToXml(T obj)
        {
            using (StringWriter textWriter = new StringWriter(new StringBuilder()))
            {
                var serializer = new XmlSerializer(typeof(T));
                serializer.Serialize(textWriter, obj);
                return textWriter.ToString();
            }
        }
    }
}
