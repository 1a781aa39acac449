/*
 * Deep-copies an object by round-tripping it through a DataContractSerializer in memory. The
 * object is written to a stream and read back as a new object graph, and PreserveObjectReferences
 * keeps shared and circular references intact.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace LandaRen.Core.Utilities
{
    public static class ObjectDeepCopyExtension
    {
        public static T DeepCopy<T>(this T obj)
        {
            // The check uses the static type T, while the serializer uses obj.GetType(). Null
            // input is rejected only after this check.
            if (!typeof(T).IsSerializable)
            {
                throw new InvalidOperationException("The source object must be serializable");
            }

            if (ReferenceEquals(obj, null))
            {
                throw new InvalidOperationException("The source object must not be null");
            }

            T result = default(T);
            using (var memoryStream = new MemoryStream())
            {
                var formatter = new DataContractSerializer(obj.GetType(), new DataContractSerializerSettings { PreserveObjectReferences = true });
                formatter.WriteObject(memoryStream, obj);
                memoryStream.Seek(0, SeekOrigin.Begin);
                result = (T) formatter.ReadObject(memoryStream);
                memoryStream.Close();
            }

            return result;
        }
    }
}
