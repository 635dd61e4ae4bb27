/*
 * Converts between objects that XmlSerializer can handle and XmlDocument instances by passing the
 * XML text through an in-memory stream. Each direction writes into a MemoryStream, rewinds it to
 * position 0 and reads it back with the other API.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace TorriRix.DaoTraining.Common.Utilities
{
    public class Serialization
    {

        public static T FillObjectFromXMLDoc<T>(XmlDocument xmlDoc)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                StreamWriter sw = new StreamWriter(stream);
                sw.Write(xmlDoc.OuterXml);
                // Flush pushes the buffered text into the MemoryStream; without it the
                // deserializer could read an empty or partial stream.
                sw.Flush();

                XmlSerializer xs = new XmlSerializer(typeof(T));
                stream.Position = 0;
                return (T) xs.Deserialize(stream);
            }
        }


        public static XmlDocument FillXmlDocFromObject<T>(T obj)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                StreamReader sr = new StreamReader(stream);
                XmlSerializer xs = new XmlSerializer(typeof(T));
                xs.Serialize(stream, obj);
                // Serialize leaves the position at the end, so without rewinding ReadToEnd would
                // return nothing.
                stream.Position = 0;
                XmlDocument xd = new XmlDocument();
                xd.LoadXml(sr.ReadToEnd());
                return xd;
            }
        }

    }
}
