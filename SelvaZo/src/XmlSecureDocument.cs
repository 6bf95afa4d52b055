/*
 * An XmlDocument whose Load and Save by file name read and write an encrypted file through
 * Encryptor, while LoadNoDecrypt and SaveNoEncrypt use plain files. External resources are not
 * resolved, because XmlResolver is set to null. Save writes the document to a memory stream, reads
 * it back as text, encrypts that text and writes the result to the file; Dispose closes that
 * stream if it is still open.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;


namespace SelvaZo
{
    public class XmlSecureDocument : XmlDocument, IDisposable
    {

       
        MemoryStream memoryStream;

        public XmlSecureDocument()
        {
            // With a null XmlResolver, external DTDs and entities are not fetched while loading.
            this.XmlResolver = null;
        }

        public void Dispose()
        {
            if (memoryStream != null)
            {
                memoryStream.Close();
                memoryStream.Dispose();
                memoryStream = null;
            }
        }


        public void LoadNoDecrypt(string fileName)
        {
            base.Load(fileName);
        }
        public void SaveNoEncrypt(string fileName)
        {
            base.Save(fileName);
        }

        /// <summary>
        /// The file is decrypted into a stream, which is loaded through the Stream overload before
        /// the Encryptor is disposed.
        /// </summary>
        public override void Load(string fileName)
        {
            using (Encryptor e = new Encryptor())
            {
                Stream fs = e.DecryptFile(fileName);
                Load(fs);
            }
        }
        public override void Save(string fileName)
        {
            Encryptor e = new Encryptor();
            // The stream is kept in a field, so Dispose can close it if Save stops partway.
            memoryStream = new MemoryStream();
            Save(memoryStream);
            using (StreamReader sr = new StreamReader(memoryStream))
            {
                memoryStream.Position = 0;
                string buff = sr.ReadToEnd();
                // The text is turned into UTF-8 bytes and back into a string before it is
                // encrypted.
                byte[] bytestring = Encoding.UTF8.GetBytes(buff);
                string rightStr = Encoding.UTF8.GetString(bytestring);
                string encrypted = e.EncryptText(rightStr);
                System.IO.File.WriteAllText(fileName, encrypted);
            }
             
            // The Encryptor is disposed only when the steps above do not throw.
            e.Dispose();

            if (memoryStream != null)
            {
                memoryStream.Close();
                memoryStream.Dispose();
            }

        }



    }
    
}
