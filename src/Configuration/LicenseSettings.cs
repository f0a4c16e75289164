/*
 * Keeps license details in an XML file whose serialized LicenseSettings element is encrypted in
 * place with XML Encryption. Save serializes the object, reloads the file and calls Encrypt, which
 * encrypts the element under a fresh AES-256 session key and wraps that key with an RSA key from
 * the CSP container named by the LicenseFileMasterKey setting. Encrypt also stores that RSA key
 * blob, after passing it through RijndaelManagedEncryption, in an EncryptionProperty. Load runs
 * the reverse: Decrypt restores the RSA key from that property, resolves it by the key name rsaKey
 * and decrypts the document, then Deserialize turns the plain XML back into an object.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace ADBulkContacts.Common.Configuration
{
    [Serializable()]
    public class LicenseSettings
    {
        public string LicenseKey
        { get; set; }

        public string ProductReleaseNo
        { get; set; }

        public string CustomerName
        { get; set; }

        public string RegistrationDate
        { get; set; }

        public string MaintenanceExpiryDate
        { get; set; }

        public static LicenseSettings Load(string fileName)
        {
            var license = new LicenseSettings();
            // A missing file is not an error: the caller gets a new instance whose string
            // properties are all null.
            if (!File.Exists(fileName))
            {
                return license;
            }

            var xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.PreserveWhitespace = true;
            xmlDoc.Load(fileName);

            // Opens the RSA key container named by the master key setting; Decrypt then replaces
            // this key with the one imported from the file itself.
            var rsaKey = new RSACryptoServiceProvider(new CspParameters{ KeyContainerName = Properties.Settings.Default.LicenseFileMasterKey });
            // The same provider is passed as both Alg and rsaKey, and the name rsaKey must match
            // the KeyInfoName that Save wrote through Encrypt.
            LicenseSettings.Decrypt(xmlDoc, rsaKey, "rsaKey", rsaKey);

            var deserializedLicense = Deserialize(xmlDoc, typeof(LicenseSettings));

            return (LicenseSettings)deserializedLicense; 
        }

        public void Save(string filePath)
        {
            var settings = new XmlWriterSettings
            {
                NewLineHandling = NewLineHandling.Entitize,
                Indent = true
            };

            // The file is written twice: first as plain XML here, then overwritten with the
            // encrypted document once Encrypt has replaced the root element.
            using (var writer = XmlWriter.Create(filePath, settings))
            {
                var serializer = new XmlSerializer(typeof(LicenseSettings));
                serializer.Serialize(writer, this);
                writer.Close();
            }

            var rsaKey = new RSACryptoServiceProvider(new CspParameters
            {
                KeyContainerName = Properties.Settings.Default.LicenseFileMasterKey
            });

            var doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.PreserveWhitespace = true;
            doc.Load(filePath);
            // Encrypts the element named LicenseSettings, which is the root element the serializer
            // writes for this type; Encrypt clears rsaKey, so it is not used again here.
            Encrypt(doc, "LicenseSettings", "EncryptedElement1", rsaKey, "rsaKey", rsaKey);

            doc.Save(filePath);
        }

        public static object Deserialize(XmlDocument xml, Type type)
        {
            var mySerializer = new XmlSerializer(type);
            var xmlString = xml.OuterXml.ToString();
            // Rebuilds a reader from the document text with DTD processing prohibited and no
            // resolver, so any DTD in the input makes the read fail.
            XmlReader r = new XmlTextReader(new MemoryStream(Encoding.UTF8.GetBytes(xmlString))) { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            Exception TheException = null;
            try
            {
                return mySerializer.Deserialize(r);
            }
            catch (Exception E)
            {
                TheException = E;
            }
            finally
            {
                r.Close();
                if (TheException != null) throw TheException;
            }
            return null;
        }

        public static void Encrypt(XmlDocument Doc, string ElementToEncrypt, string EncryptionElementID, RSA Alg, string KeyName, RSACryptoServiceProvider rsaKey)
        {
            if (Doc == null) throw new ArgumentNullException("Doc");
            if (ElementToEncrypt == null) throw new ArgumentNullException("ElementToEncrypt");
            if (EncryptionElementID == null) throw new ArgumentNullException("EncryptionElementID");
            if (Alg == null) throw new ArgumentNullException("Alg");
            if (KeyName == null) throw new ArgumentNullException("KeyName");
            if(rsaKey == null) throw new ArgumentNullException("rsaKey");

            // An XmlNodeList index past the end yields null, so a document without this tag
            // reaches the XmlException below rather than failing on the cast; only the first match
            // is encrypted.
            var elementToEncrypt = Doc.GetElementsByTagName(ElementToEncrypt)[0] as XmlElement;
            if (elementToEncrypt == null)
            {
                throw new XmlException("The specified element was not found");
            }

            RijndaelManaged sessionKey = null;

            try
            {
                sessionKey = new RijndaelManaged();
                // Setting the key size discards any earlier key, so every call encrypts under a
                // newly generated 256-bit session key.
                sessionKey.KeySize = 256;

                var eXml = new EncryptedXml();

                // false encrypts the whole element, tags included; this matches the element type
                // set on the EncryptedData and the false passed to ReplaceElement below.
                var encryptedElement = eXml.EncryptData(elementToEncrypt, sessionKey, false);

                var encryptedData = new EncryptedData();
                encryptedData.Type = EncryptedXml.XmlEncElementUrl;
                encryptedData.Id = EncryptionElementID;
                encryptedData.EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncAES256Url);

                var encryptedKey = new EncryptedKey();
                // false selects PKCS #1 v1.5 padding for wrapping the session key, which is why
                // the method URI below is the RSA 1.5 one.
                var encryptedSessionKey = EncryptedXml.EncryptKey(sessionKey.Key, rsaKey, false);
                encryptedKey.CipherData = new CipherData(encryptedSessionKey);
                encryptedKey.EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncRSA15Url);

                // Create an "Encryption Property" element holding the protected key blob
                XmlDocument tempDoc = new XmlDocument();

                XmlElement encPassword = tempDoc.CreateElement("EncryptionProperty", EncryptedXml.XmlEncNamespaceUrl);
                // Exports the RSA key including its private parameters, base64-encodes it and
                // passes it through EncryptRijndael with the master key setting; Decrypt reads
                // this text back from the first EncryptionProperty element.
                encPassword.InnerText = Helpers.RijndaelManagedEncryption.EncryptRijndael(Convert.ToBase64String(rsaKey.ExportCspBlob(true)), Properties.Settings.Default.LicenseFileMasterKey);
                EncryptionProperty MyProperty = new EncryptionProperty(encPassword);
                encryptedKey.AddProperty(MyProperty);  

                var dataReference = new DataReference();
                dataReference.Uri = "#" + EncryptionElementID;

                encryptedKey.AddReference(dataReference);
                encryptedData.KeyInfo.AddClause(new KeyInfoEncryptedKey(encryptedKey));

                var clause = new KeyInfoName();
                clause.Value = KeyName;
  
                // This name is what the AddKeyNameMapping call in Decrypt matches when it looks up
                // the key to unwrap the session key.
                encryptedKey.KeyInfo.AddClause(clause);

                encryptedData.CipherData.CipherValue = encryptedElement;

                // Swaps the plaintext element for the EncryptedData inside Doc only; nothing
                // reaches disk until the caller saves the document.
                EncryptedXml.ReplaceElement(elementToEncrypt, encryptedData, false);
            }
            catch (Exception ex)
            {
                if (sessionKey != null)
                {
                    sessionKey.Clear();
                }
                rsaKey.Clear();
                throw ex;
            }
            finally
            {
                // Runs on success and failure alike: the session key and the caller's rsaKey are
                // both cleared, so rsaKey cannot be reused after Encrypt returns.
                if (sessionKey != null)
                {
                    sessionKey.Clear();
                }
                rsaKey.Clear();
            }
        }

        public static void Decrypt(XmlDocument Doc, RSA Alg, string KeyName, RSACryptoServiceProvider rsaKey)
        {
            // The key blob comes from the first EncryptionProperty element in the document; a
            // document without one throws here.
            var encPassword = Doc.GetElementsByTagName("EncryptionProperty")[0].InnerText;
            // Decodes the stored blob and imports it into rsaKey, replacing the key the container
            // held when it was opened.
            rsaKey.ImportCspBlob(Convert.FromBase64String(Helpers.RijndaelManagedEncryption.DecryptRijndael(encPassword, Properties.Settings.Default.LicenseFileMasterKey)));
            try
            {
                if (Doc == null)
                    throw new ArgumentNullException("Doc");
                if (Alg == null)
                    throw new ArgumentNullException("Alg");
                if (KeyName == null)
                    throw new ArgumentNullException("KeyName");
                if(rsaKey == null)
                    throw new ArgumentNullException("rsaKey");
               
                CryptoConfig.AddAlgorithm(typeof(RijndaelManaged), EncryptedXml.XmlEncAES256Url);
                var eXml = new EncryptedXml(Doc);            
                eXml.AddKeyNameMapping(KeyName, rsaKey);
                // Decrypts the EncryptedData elements in Doc in place, using the key name mapping
                // to unwrap the session key.
                eXml.DecryptDocument();
            }
            catch (Exception ex)
            {
                // rsaKey is cleared only on failure; on success it stays usable and is left to the
                // caller.
                rsaKey.Clear();
                throw ex;
            }
        }
}
}
