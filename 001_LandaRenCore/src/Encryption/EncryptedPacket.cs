namespace LandaRen.Core.Encryption
{
    using System;
    using System.IO;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// This class represents an encrypted packet returned by HybridEncryption class
    /// </summary>
    [Serializable]
    public class EncryptedPacket
    {
        /// <summary>
        /// Gets or sets encrypted session key (Aes key)
        /// </summary>
        public byte[] EncryptedSessionKey { get; set; }

        /// <summary>
        /// Gets or sets encrypted data
        /// </summary>
        public byte[] EncryptedData { get; set; }

        /// <summary>
        /// Gets or sets IV which is random value per packet
        /// </summary>
        public byte[] Iv { get; set; }

        /// <summary>
        /// Gets or sets Hmac which ensures the integrity of data
        /// </summary>
        public byte[] Hmac { get; set; }

        /// <summary>
        /// Gets or sets Input Used for Digital Signature.
        /// </summary>
        public byte[] Signature { get; set; }

        /// <summary>
        /// sample of serializing to XML
        /// </summary>
        /// <returns>XML representation of this object</returns>
        public string ToXml()
        {
            string xmlString = null;
            // XmlSerializer needs the public parameterless constructor and public settable
            // properties. Byte arrays are written as base64 text, and null properties are left
            // out.
            var serializer = new XmlSerializer(typeof(EncryptedPacket));
            using (var sw = new StringWriter())
            {
                using (var xmlWriter = XmlWriter.Create(sw))
                {
                    serializer.Serialize(xmlWriter, this);
                    // With a StringWriter the XML declaration names utf-16.
                    xmlString = sw.ToString();
                }
            }

            return xmlString;
        }

        /// <summary>
        /// sample of deserializing from a given XML
        /// </summary>
        /// <param name="xml">object in XML format</param>
        /// <returns>Encrypted object</returns>
        public static EncryptedPacket FromXml(string xml)
        {
            EncryptedPacket encryptedPacket = null;
            var serializer = new XmlSerializer(typeof(EncryptedPacket));
            // A null xml throws ArgumentNullException here; malformed or foreign XML throws
            // InvalidOperationException from Deserialize.
            using (var sr = new StringReader(xml))
            {
                using (var xmlReader = XmlReader.Create(sr))
                {
                    encryptedPacket = (EncryptedPacket)serializer.Deserialize(xmlReader);
                }
            }

            return encryptedPacket;
        }
    }
}
