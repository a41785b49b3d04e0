/*
 * Wraps the framework's XmlSerializer. Serialize writes an object by its runtime type to a file,
 * replacing what the file held. Deserialize moves to the root element and asks TypeProvider for
 * the type named like the root's local name, so the assembly of that type must be added to
 * TypeProvider before any read; an unknown name throws there.
 */
using System.IO;
using System.Xml;

namespace Alnotor.DataCollection.Xml
{
    public class XmlSerializer
    {
        private TypeProvider _typeProvider = new TypeProvider();
        public TypeProvider TypeProvider
        {
            get { return _typeProvider; }
        }

        public void Serialize(object obj, string fileName)
        {
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(obj.GetType());
            using (StreamWriter sw = new StreamWriter(fileName))
                serializer.Serialize(sw, obj);
        }

        /// <summary>
        /// Тип объекта находится через TypeProvider по имени корневого элемента.
        /// </summary>
        public object Deserialize(string xml)
        {
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                reader.MoveToContent();
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(TypeProvider.GetType(reader.LocalName));
                return serializer.Deserialize(reader);
            }
        }
    }
}
