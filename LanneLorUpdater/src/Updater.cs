using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Net;
using System.ComponentModel;
using System.Threading;
using System.Net.Sockets;
using Microsoft.Win32;
using ICSharpCode.SharpZipLib.Zip;
using System.Text.RegularExpressions;

namespace LanneLorUpdater
{


    class CatalogXml
    {
        public string installerVersion;
        public string installerFileName;

        public string patchVersion;
        public string patchFileName;

        public bool patchFlag;  // true - patch is available, false - no patch available

        public CatalogXml(string _installerVersion = "", string _installerName = "",
                          string _patchVersion = "", string _patchName = "")
        {
            this.installerVersion = _installerVersion;
            this.installerFileName = _installerName;
            this.patchVersion = _patchVersion;
            this.patchFileName = _patchName;

            this.patchFlag = false;
        }

        public void Clear()
        {
            this.installerVersion = "";
            this.installerFileName = "";
            this.patchVersion = "";
            this.patchFileName = "";
            this.patchFlag = false;
        }
    }

    class SGUpdater
    {
        static string m_sgName = SelvaZo.Properties.Resources.ProductNameUIShort;
        static string m_sgNameFull = SelvaZo.Properties.Resources.ProductNameUI;
        static string m_UpdateFolder = SelvaZo.AppGeneralInfo.SGAppDataFolder() + "\\sgupd.tmp";
        const string sgUpdCommonName = "sgupd";
        private Version m_SGVersion;
        private string m_UpdateVersion = "";
        private string m_Server   = "http://upd.updates.example";   //Default server
        private string m_Location = "/evnonia/online/lannelor";  // default path
        private WebClient m_WC;
        private bool isDownloadComplete;
        
        private CatalogXml CatalogInfo;
        
        //UDP listener params  
        private string listenTcpAddress = "127.0.0.1";
        public int listenTcpPort;
        
        public string mutexName = SelvaZo.AppGeneralInfo.UpdMutexName();
        
        private int waitTimeForSGClose = 10;

        [DllImport("SGUtils.dll")]
        static extern bool SGIsCorrectCert(string fileName);


        public string UpdateVersion
        {
            get { return m_UpdateVersion; }
        }

        public string SGName
        {
            get { return m_sgName; }
        }

        public string SGNameFull
        {
            get { return m_sgNameFull; }
        }

        public string Server
        {
            get { return m_Server; }
        }

        public string Location
        {
            get { return m_Location; }
        }


        public SGUpdater()
        {
            m_SGVersion = new Version(SelvaZo.AppGeneralInfo.SGAppVersion());
            CatalogInfo = new CatalogXml();
        }


        //--------------------------private methods--------------------    
        private bool IsCorrectCertificate(string fileName)
        {
            if (fileName == "")
            {
                UpdTracer.Message("Empty argument in IsCorrectCertificate()");
                return false;
            }
            try
            {
                return SGIsCorrectCert(fileName);
            }
            catch (Exception ex)
            {
                UpdTracer.Debug("Certificaion check failed", ex);
                return false;
            }
            }

        private bool IsNewPatch()
        {
            try 
            {
                Version UpdatePatchVersion = new Version(CatalogInfo.patchVersion);
            
                if (UpdatePatchVersion == null)
                    return false;

            
                Version UpdateVersion       = new Version(UpdatePatchVersion.Major, UpdatePatchVersion.Minor, UpdatePatchVersion.Build);
                Version SGVersion           = new Version(m_SGVersion.Major, m_SGVersion.Minor, m_SGVersion.Build);

                int UpdatePatchId           = UpdatePatchVersion.Revision;
                int SGPatchId               = m_SGVersion.Revision;

                if ((SGVersion.CompareTo(UpdateVersion) == 0) && (SGPatchId < UpdatePatchId))
                {
                    m_UpdateVersion = UpdatePatchVersion.ToString();
                    return true;
                }
            }
            catch(Exception){};

            return false;
        }

        private bool IsNewMajorUpdate()
        {
            try
            {
                Version UpdateInstallerVersion = new Version(CatalogInfo.installerVersion);

                if (UpdateInstallerVersion == null)
                    return false;

                Version UpdateVersion       = new Version(UpdateInstallerVersion.Major, UpdateInstallerVersion.Minor, UpdateInstallerVersion.Build);
                Version SGVersion           = new Version(m_SGVersion.Major, m_SGVersion.Minor, m_SGVersion.Build);

                if (SGVersion.CompareTo(UpdateVersion) < 0)
                {
                    m_UpdateVersion = UpdateInstallerVersion.ToString();
                    return true;
                }
            }
            catch (Exception) { };

            return false;
        }

        private bool ReadXml(string _xml)
        {
            try
            {
                XmlDocument Doc = new XmlDocument();
                Doc.Load(_xml);
                XmlNode Node = Doc.DocumentElement;

                ParseXml(Node);
                return true;
            }
            catch (Exception ex)
            {
                UpdTracer.Debug("ReadXml() failed", ex);
                return false;
            }
        }

        private void ReadCatalogNode(XmlNode node)
        {
            if (node.Name == "UpdateInfo")
            {
                XmlNamedNodeMap Attr = node.Attributes;
                foreach (XmlNode item in Attr)
                {
                    if (item.Name == "version")
                        CatalogInfo.installerVersion = item.Value;
                    if (item.Name == "name")
                        CatalogInfo.installerFileName = item.Value;
                };
            }
            else if (node.Name == "PatchInfo")
            {
                XmlNamedNodeMap Attr = node.Attributes;
                foreach (XmlNode item in Attr)
                {
                    if (item.Name == "patchVersion")
                        CatalogInfo.patchVersion = item.Value;
                    if (item.Name == "patchName")
                        CatalogInfo.patchFileName = item.Value;
                };
            }
        }

        private void ParseXml(XmlNode node)
        {
            if (node != null)
                ReadCatalogNode(node);

            if (node.HasChildNodes)
            {
                node = node.FirstChild;
                while (node != null)
                {
                    ParseXml(node);
                    node = node.NextSibling;
                }
            }
        }

        private void UnZip(string _zipFile, string _targetDir)
        {
            _targetDir += "\\";
            string baseDir = Path.GetFullPath(_targetDir);

            using (ZipInputStream s = new ZipInputStream(File.OpenRead(_zipFile)))
            {
                ZipEntry theEntry;
                while ((theEntry = s.GetNextEntry()) != null)
                {
                    string entryPath = Path.GetFullPath(Path.Combine(baseDir, theEntry.Name));
                    if (!entryPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                    {
                        UpdTracer.Message("Skipped archive entry outside target folder: " + theEntry.Name);
                        continue;
                    }

                    string directoryName = Path.GetDirectoryName(theEntry.Name);
                    string fileName = Path.GetFileName(theEntry.Name);

                    if (directoryName.Length > 0)
                    {
                        Directory.CreateDirectory(_targetDir + directoryName);
                    }
                    if (fileName != String.Empty)
                    {
                        using (FileStream streamWriter = File.Create(_targetDir + directoryName + "\\" + fileName))
                        {
                            int size = 2048;
                            byte[] data = new byte[2048];
                            while (true)
                            {
                                size = s.Read(data, 0, data.Length);
                                if (size > 0)
                                {
                                    streamWriter.Write(data, 0, size);
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                }

            }

        }

        private bool GetFile(string _remoteFile, string _localFile, int _timeout)
        {
            bool res = false;
            try
            {
                m_WC = new WebClient();
                m_WC.Proxy.Credentials = CredentialCache.DefaultCredentials;
                m_WC.Credentials = CredentialCache.DefaultCredentials;
                m_WC.Headers["Pragma"]        = "no-cache";
                m_WC.Headers["Cache-Control"] = "private, no-cache";

                Uri URI = new Uri(_remoteFile);
                
                m_WC.DownloadFileCompleted += new AsyncCompletedEventHandler(GetFile_complete);
                //Download the selected file
                m_WC.DownloadFileAsync(URI, _localFile);

                while ( (_timeout>0) && (!isDownloadComplete) )
                {
                    Thread.Sleep(1000);
                    _timeout -= 1;
                };
                if ( (_timeout==0) && !isDownloadComplete )
                    m_WC.CancelAsync();
                m_WC.Dispose();

                if ((getLocalFileSize(_localFile) == getRemoteFileSize(_remoteFile)) && (getLocalFileSize(_localFile)!=0))
                    res = true;

            }
            catch (Exception ex)
            {
                UpdTracer.Debug("GetFile() failed", ex);

                if (File.Exists(_localFile))
                    File.Delete(_localFile);
            }
          return res;
        }

        private int getRemoteFileSize(string _remoteFile)
        {
            try
            {
                Uri URI = new Uri(_remoteFile);
                HttpWebRequest myHttpWebRequest = (HttpWebRequest)WebRequest.Create(URI);
                myHttpWebRequest.Proxy = WebRequest.GetSystemWebProxy();
                myHttpWebRequest.Proxy.Credentials = CredentialCache.DefaultCredentials;
                myHttpWebRequest.Credentials = CredentialCache.DefaultCredentials;
                HttpWebResponse myHttpWebResponse = (HttpWebResponse)myHttpWebRequest.GetResponse();
                //Returns the length of the file in bytes
                myHttpWebResponse.Close();
                return (int)myHttpWebResponse.ContentLength;
            }
            catch (Exception ex)
            {
                UpdTracer.Debug("getRemoteFileSize() failed", ex);
                return 0;
            }
        }

        private int getLocalFileSize(string _localFile)
        {
            //Checking if target is a directory
            if (_localFile.EndsWith("\\"))
                return 0;

            FileInfo locFile = new FileInfo(_localFile);
            return (int)locFile.Length;
        }

        private void GetFile_complete(object sender, AsyncCompletedEventArgs c)
        {
            isDownloadComplete = true;
        }

        private string GetAppDataPath()
        {
            string res = "";
            
            try
            {
                RegistryKey appDataKey = Registry.LocalMachine.OpenSubKey(LanneLorUpdater.Properties.Resources.RegKeyAppData);
                res = appDataKey.GetValue("Common AppData").ToString();
                appDataKey.Close();
            }
            catch (Exception) {};
            return res;
        }

        private bool ZipCheck(string _targetArchive)
        {
            bool res = false;

            try
            {
                ZipFile target = new ZipFile(_targetArchive);
                res = target.TestArchive(false);
                target.Close();
            }
            catch (Exception ex)
            {
                UpdTracer.Debug("ZipCheck() failed", ex);
            }
            
            return res;
        }
        //--------------------------End of private methods--------------------


        public void SetConfiguration(string cfgServer, string cfgLocation)
        {
            UpdTracer.Message("Set specific update configuration. Server: \"" + cfgServer + "\", path: \"" + cfgLocation + "\"");
            Regex endslash = new Regex(@"\/$");
            if ((cfgServer != null) && (cfgServer != ""))
            {
                cfgServer = endslash.Replace(cfgServer, "");
                this.m_Server = cfgServer;
            }
            if ((cfgLocation != null) && (cfgLocation != ""))
            {
                cfgLocation = endslash.Replace(cfgLocation, "");
                this.m_Location = cfgLocation;
            }
        }

        public string CheckUpdate()
        {
            string res = "chk_error";
       
            //Create hidden directory for update
            try
            {
                if (Directory.Exists(m_UpdateFolder))
                    Directory.Delete(m_UpdateFolder, true);

                DirectoryInfo di = Directory.CreateDirectory(m_UpdateFolder);
                di.Attributes = FileAttributes.Directory | FileAttributes.Hidden;
            }
            catch (Exception ex)
            {
                UpdTracer.Debug("Create hidden folder failed", ex);
                return res;
            }

            //Download server catalog

            string cURL = m_Server + m_Location;
            if (getOEM() != "1001")
            {
                cURL += "/" + getOEM();
            }
            cURL += "/catalog.zip";
            string cLFN = m_UpdateFolder + @"\catalog.zip";

            if (GetFile(cURL, cLFN, 60))
            {
                //Unpack catalog into current directory for update
                try
                {
                    UnZip(cLFN, m_UpdateFolder);
                }
                catch (Exception ex)
                {
                    UpdTracer.Debug("Unzip failed", ex);
                    return res;
                }

                if (!ReadXml(m_UpdateFolder + @"\catalog.xml"))
                    return res;
                UpdTracer.Message("Current " + m_sgName + " version: " + m_SGVersion.ToString());

                if (IsNewMajorUpdate())
                {
                    UpdTracer.Message("New major version is available: " + m_UpdateVersion);
                    res = "chk_new_version";
                }
                else if (IsNewPatch())
                {
                    UpdTracer.Message("New patch version is available: " + m_UpdateVersion);
                    res = "chk_new_version";
                }
                else
                {
                    UpdTracer.Message("No update is available");
                    res = "chk_no_new_version";
                }
            }
            return res;
        }

        private string getOEM()
        {
            string result = "1001";
            string OEM = "";
            try
            {
                OEM = SelvaZo.LicenseHelper.HU100.Substring(SelvaZo.LicenseHelper.HU100.Length - 4);
                if (OEM != "")
                {
                    result = OEM;
                }
            }
            catch (Exception)
            {
            }
            return result;
        }
 

        public string GetUpdate()
        {
            //Download update
            string res = "get_error";

            //Check necessity of patch
            if (!ReadXml(m_UpdateFolder + @"\catalog.xml"))
                return res;

            if (!IsNewMajorUpdate() && IsNewPatch())
                CatalogInfo.patchFlag = true;

            string pURL = m_Server + m_Location;
            if (getOEM() != "1001")
            {
                pURL += "/" + getOEM();
            }
            string pLFN = m_UpdateFolder;
            
            if (CatalogInfo.patchFlag)
            {
                pURL += "/" + CatalogInfo.patchFileName;
                pLFN += @"\" + CatalogInfo.patchFileName;
            }
            else
            {
                pURL += "/" + CatalogInfo.installerFileName;
                pLFN += @"\" + CatalogInfo.installerFileName;
            }
            //The file must stay inside the update folder
            if (!Path.GetFullPath(pLFN).StartsWith(Path.GetFullPath(m_UpdateFolder + "\\"), StringComparison.OrdinalIgnoreCase))
                return res;

            //Remove file if exists
            if (File.Exists(pLFN))
            {
                try
                {
                    File.Delete(pLFN);
                }
                catch (Exception ex)
                {
                    UpdTracer.Debug("Remove local file failed. ", ex);
                }
            }

            UpdTracer.Message("Download update: " + m_UpdateVersion);
            UpdTracer.Message("Remote file:  " + pURL);

            DownStatus info = new DownStatus(pURL, pLFN);
            DialogResult dr = info.ShowDialog();
            if (dr == DialogResult.OK)
            {
                int locSize = getLocalFileSize(pLFN);
                int remSize = getRemoteFileSize(pURL);
                if ( (locSize == remSize) && (locSize!=0))
                {
                    UpdTracer.Message("Download complete. Update size: " + locSize.ToString());
                    if (IsCorrectCertificate(pLFN))
                    {
                        res = "get_ok";
                    }
                    else
                    {
                        UpdTracer.Message("Error: Downloaded file \"" + pLFN + "\" has no or has invalid digital signature");
                        res = "get_cert_error";
                    }

                }
            }
            else if (dr == DialogResult.Cancel)
            {
                UpdTracer.Message("Download cancelled");
                
                res = "upd_cancel";
            }
            
            return res;
        }
      

        public bool isSGAlive(string _fzProcName)
        {
            try
            {
                Process[] p = Process.GetProcessesByName(_fzProcName);
                
                if (p.Length == 0)
                    return false;
            }
            catch (Exception ex)
            {
                UpdTracer.Debug("isSGAlive() failed", ex);
            }

            return true;
        }
        
        
        public void sendMessage(string _msg)
        {
            try
            {
                TcpClient tcpClient = new TcpClient();
                tcpClient.Connect(new IPEndPoint(IPAddress.Parse(listenTcpAddress), listenTcpPort));
                Byte[] data = System.Text.Encoding.ASCII.GetBytes(_msg.ToCharArray());
                tcpClient.GetStream().Write(data, 0, data.Length);
                tcpClient.Close();
            }
            catch (Exception) { };
            
        }

        public string SetUpdate()
        {
            string res = "set_error";

            if (isSGAlive(m_sgName))
            {
                //term SG
                //Send terminate message to SG
                sendMessage("sg_close");

                //Check if SG was terminated
                while ((waitTimeForSGClose > 0) && isSGAlive(m_sgName))
                {
                    Thread.Sleep(1000);
                    waitTimeForSGClose -= 1;
                }
                if (waitTimeForSGClose <= 0)
                {
                    QuestionForm qf = new QuestionForm();
                    qf.DialogResult = DialogResult.None;
                    while (isSGAlive(m_sgName))
                    {
                        if (qf.ShowDialog() != DialogResult.OK)
                        {
                            res = "upd_cancel";
                            qf.Dispose();
                            return res;
                        }
                    }
                }
            }

            string updDir = Path.GetDirectoryName(m_UpdateFolder);

            Process updInstaller = new Process();
            
            string updPath = updDir + "\\" + sgUpdCommonName + ".tmp\\";
            if (CatalogInfo.patchFlag) //Patch always would be zip file 
                updPath += CatalogInfo.patchFileName;
            else
                updPath += CatalogInfo.installerFileName;

            updInstaller.StartInfo.FileName = updPath;

            try
            {
                if (!updInstaller.StartInfo.FileName.EndsWith("\\"))
                {
                    updInstaller.Start();
                    res = "set_ok";
                }
            }
            catch (Exception ex)
            {
                UpdTracer.Debug("Application start failed", ex);
            }

            return res;
        }
    }
}
