using System;
using System.IO;
using SelvaZo;

namespace MelteDex
{
    /// <summary>
    /// Keeps the parent's password with its secret question and answer in one file under the data
    /// folder, one line each, every line encrypted by the product's Encryptor. No file, or an empty
    /// password, means the access protection is off.
    /// </summary>
    public class PasswordChecker
    {
        private const int PASSWORD = 0;
        private const int QUESTION = 1;
        private const int ANSWER = 2;

        private string m_fileName;

        public PasswordChecker()
        {
            m_fileName = AppGeneralInfo.DataFolder() + "access.dat";
        }

        /// <summary>
        /// Password, question and answer in plain text; three empty strings when nothing is stored
        /// or the file cannot be read.
        /// </summary>
        private string[] load()
        {
            string[] values = new string[] { "", "", "" };
            try
            {
                if (!File.Exists(m_fileName))
                    return values;

                string[] lines = File.ReadAllLines(m_fileName);
                using (Encryptor enc = new Encryptor())
                {
                    for (int i = 0; i < values.Length && i < lines.Length; i++)
                        values[i] = enc.DecryptText(lines[i]);
                }
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }
            return values;
        }

        public void CreateStorage(string password, string question, string answer)
        {
            using (Encryptor enc = new Encryptor())
            {
                File.WriteAllLines(m_fileName, new string[] { enc.EncryptText(password), enc.EncryptText(question), enc.EncryptText(answer) });
            }
        }

        /// <summary>
        /// True when no password is stored, so nothing guards the program.
        /// </summary>
        public bool IsAccessDisabled()
        {
            return load()[PASSWORD] == "";
        }

        public void DisableAccessGui()
        {
            if (File.Exists(m_fileName))
                File.Delete(m_fileName);
        }

        public bool CheckPassword(string password)
        {
            string stored = load()[PASSWORD];
            return stored != "" && stored == password;
        }

        public string RestoreQuestion()
        {
            return load()[QUESTION];
        }

        /// <summary>
        /// The stored password when the answer matches the stored one (surrounding spaces and case
        /// ignored), otherwise "".
        /// </summary>
        public string RestorePassword(string answer)
        {
            string[] values = load();
            if (values[ANSWER].Trim() != "" && String.Equals(values[ANSWER].Trim(), answer.Trim(), StringComparison.OrdinalIgnoreCase))
                return values[PASSWORD];
            return "";
        }
    }
}
