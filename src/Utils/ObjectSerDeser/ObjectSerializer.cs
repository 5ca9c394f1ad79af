/*
 * Round-trips objects through BinaryFormatter and an in-memory stream; the caller owns and
 * disposes the returned stream.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace CommunicationLibrary.Communication.Utils.ObjectSerDeser
{
    public class ObjectSerializer
    {
        //Convert an object to a byte-array
        public MemoryStream SerializeToStream(object o)
        {
            MemoryStream memoryStream = new MemoryStream();
            IFormatter formatter = new BinaryFormatter();

            formatter.Serialize(memoryStream, o);
            return memoryStream;
        }

        //Convert a byte-array to an Object
        public object DeserializeFromStream(MemoryStream stream)
        {
            IFormatter formatter = new BinaryFormatter();
            // Serializing leaves the position at the end, so rewinding here lets a stream from
            // SerializeToStream be passed straight back.
            stream.Seek(0, SeekOrigin.Begin);
            return formatter.Deserialize(stream);
        }
    }
}
