/*
 * Standalone extension helpers with no shared state, covering hex text, directory creation, deep
 * copies through a BinaryFormatter round trip, URI building, relative times and
 * XElement-to-XmlNode conversion.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using System.Xml.Linq;

namespace LandaRen.Core.Utilities
{
    public static class UtilityExtensions
    {
        /// <summary>
        /// Writes two uppercase digits per byte, high nibble first, so { 0x3C, 0x0A } gives "3C0A";
        /// null gives null and an empty array gives an empty string.
        /// </summary>
        public static string BinaryToHex(this byte[] data)
        {
            if (data == null) return null;
            var c = new char[data.Length * 2];
            for (var i = 0; i < data.Length; ++i)
            {
                var b = data[i];
                c[i * 2] = NibbleToHex((byte)(b >> 4));
                c[i * 2 + 1] = NibbleToHex((byte)(b & 0xF));
            }

            return new string(c);
        }

        private static char NibbleToHex(byte nibble)
        {
            // 11 maps to 11 - 10 + 'A', which is 'B', and 3 maps to '3'.
            return (char)(nibble < 10 ? nibble + '0' : nibble - 10 + 'A');
        }

        public static DirectoryInfo EnsureDirectoryExists(this DirectoryInfo directory)
        {
            if (!directory.Exists) directory.Create();
            return directory;
        }

        public static T Clone<T>(this T source)
        {
            // Checks the declared type T, not the runtime type, and runs before the null test, so
            // a null source of a non-serializable T still throws.
            if (!typeof(T).IsSerializable) throw new ArgumentException("The type must be serializable.", "source");

            // Don't serialize a null object, simply return the default for that object
            if (source == null) return default(T);

            IFormatter formatter = new BinaryFormatter();
            Stream stream = new MemoryStream();
            using (stream)
            {
                formatter.Serialize(stream, source);
                stream.Seek(0, SeekOrigin.Begin);

                return (T)formatter.Deserialize(stream);
            }
        }

        public static Uri FormatUri(this string baseUri, string addedPath, bool endWithSlash = false)
        {
            var urlBase = new Uri(baseUri);

            var schemeAndHost = urlBase.GetLeftPart(UriPartial.Authority);
            var uri = new Uri(schemeAndHost);
            var pathContents = urlBase.GetLeftPart(UriPartial.Path).Remove(0, schemeAndHost.Length);

            if (!pathContents.EndsWith("/")) pathContents += "/";

            if (!string.IsNullOrEmpty(addedPath)) pathContents += addedPath.StartsWith("/") ? addedPath.Substring(1) : addedPath;
            if (endWithSlash && !pathContents.EndsWith("/"))
                pathContents += "/";
            else if (!endWithSlash && pathContents.EndsWith("/")) pathContents = pathContents.Substring(0, pathContents.Length - 1);
            return new Uri(uri, pathContents);
        }

        public static TimeSpan Days(this int time)
        {
            return new TimeSpan(time, 0, 0, 0);
        }

        /// <summary>
        /// Counts back from local time, so 3.Days().Ago() is three days before now.
        /// </summary>
        public static DateTime Ago(this TimeSpan time)
        {
            return DateTime.Now - time;
        }

        /// Converts an XElement to an XmlNode
        public static XmlNode GetXmlNode(this XElement element)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // The node belongs to the new XmlDocument but is not added to it.
            return xmlDoc.ReadNode(element.CreateReader());
        }
    }
}
