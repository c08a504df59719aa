/*
 * Describes one firmware package file: where it comes from, where it is stored on disk, its
 * expected size and MD5, and whether the user picked it by hand. CreateFromSessionInfo reads the
 * first usable fiasco element of a session's XML document. CreateFromValues and the two
 * constructors build the same data directly, and remote packages are always stored at one fixed
 * path under the local application data folder. After construction only the file on disk changes:
 * CheckMD5, DiskHasSpace, GetPackageDrive and DeleteLocalFile inspect or remove it through the
 * same LocalFile path.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml;
using log4net;

namespace FlasherGui {
    public class FIASCOInfo {
        /// <summary>
        /// Download target shared by every remotely described package; manual packages keep their
        /// own path instead.
        /// </summary>
        private static readonly string LOCALFILE = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\fiasco.bin";

        private static ILog log = LogManager.GetLogger(typeof(FIASCOInfo));

        private long fileSize;
        private string localFile;
        private bool manualMode;
        private string remoteFile;
        private string remoteMD5;
        private string sessionKey;
        private FIASCOVersion version;

        public static FIASCOInfo CreateFromSessionInfo(ISessionInfo sessionInfo) {
            // A session without an XML data file is rejected the same way as a null session.
            if (sessionInfo == null || sessionInfo.DataFile == null) {
                throw new ArgumentNullException("sessionInfo");
            }

            XmlNodeList fiascoNodes = sessionInfo.DataFile.GetElementsByTagName("fiasco");
            // Only the first fiasco element that has both version and file is used; the method
            // returns on it, so later elements are never read.
            foreach (XmlNode node in fiascoNodes) {
                XmlAttribute versionAttribute = node.Attributes["version"];
                XmlAttribute fileAttribute = node.Attributes["file"];
                if (versionAttribute == null || fileAttribute == null) {
                    log.Warn("Invalid node: " + node.InnerXml);
                    continue;
                }

                XmlAttribute sizeAttribute = node.Attributes["size"];
                long size = 0;
                if (sizeAttribute != null) {
                    // A missing or unparsable size leaves 0, because TryParse writes 0 on failure;
                    // DiskHasSpace then passes on any drive it can read.
                    Int64.TryParse(sizeAttribute.Value, out size);
                }

                log.Info("Found FIASCO file version " + versionAttribute.Value);
                log.Info("File size is " + size + " bytes");

                XmlAttribute md5Attribute = node.Attributes["md5"];
                // Without an md5 attribute the hash stays null, and CheckMD5 then skips the
                // comparison.
                string md5 = md5Attribute == null ? null : md5Attribute.Value;

                return new FIASCOInfo(
                    new FIASCOVersion(versionAttribute.Value),  // version
                    fileAttribute.Value,                        // file
                    md5,                                        // md5
                    sessionInfo.Session,                        // session key
                    size                                        // fileSize
                );
            }
            // Null means the document had no usable fiasco element, so callers must check for it.
            return null;
        }

        /// <summary>
        /// Same result as the session path but with caller-supplied values; a null version throws
        /// from FIASCOVersion's constructor.
        /// </summary>
        public static FIASCOInfo CreateFromValues(string version, string file, string md5, string session, long size)
        {

            return new FIASCOInfo(
                    new FIASCOVersion(version),  // version
                    file,                        // file
                    md5,                                        // md5
                    session,                        // session key
                    size                                        // fileSize
                );
        }

        /// <summary>
        /// Remote mode: the file is expected at LOCALFILE, so all remote packages share one local
        /// copy.
        /// </summary>
        public FIASCOInfo(FIASCOVersion version, string remoteFile, string remoteMD5, string sessionKey, long fileSize) {
            this.version = version;
            this.remoteFile = remoteFile;
            this.remoteMD5 = remoteMD5;
            this.sessionKey = sessionKey;
            this.fileSize = fileSize;
            this.localFile = LOCALFILE;
            this.manualMode = false;
        }

        /// <summary>
        /// Manual mode: the user's file is used in place, with no remote name, hash or session key,
        /// and a size of 0.
        /// </summary>
        public FIASCOInfo(FIASCOVersion version, string localFile) {
            this.version = version;
            this.localFile = localFile;
            this.fileSize = 0;
            this.remoteFile = null;
            this.remoteMD5 = null;
            this.sessionKey = null;
            this.manualMode = true;
        }

        /// <summary>
        /// A missing file returns Error even in manual mode, because the existence check runs
        /// before the skip case.
        /// </summary>
        public MD5Result CheckMD5() {
            log.Debug("Verifying MD5");
            if (!File.Exists(LocalFile)) {
                log.Error("File not found");
                return MD5Result.Error;
            }

            if (manualMode || remoteMD5 == null) {
                log.Info("Local file or no MD5; MD5 check skipped");
                return MD5Result.OK;
            }

            // Generate local MD5
            string localMD5 = null;
            try {
                // Opened read-only; the using block closes the stream before the comparison below.
                using (FileStream stream = File.Open(localFile, FileMode.Open, FileAccess.Read)) {
                    MD5 md5 = new MD5CryptoServiceProvider();
                    byte[] hash = md5.ComputeHash(stream);
                    // Standard formatting:
                    // "abcd" => "61-62-63-64"
                    // Remove dashes => "61626364"
                    // Lower case => "61626364"
                    localMD5 = BitConverter.ToString(hash).Replace("-", "").ToLower();
                }
            } catch (IOException exception) {
                log.Error("Unable to open file", exception);
                return MD5Result.Error;
            }

            // Ordinal, case-sensitive comparison: the remote value must be the same 32 lowercase
            // hex digits with no dashes to count as a match.
            if (localMD5 != remoteMD5) {
                log.Warn("MD5 mismatch");
                return MD5Result.Mismatch;
            }
            log.Debug("MD5 OK");
            return MD5Result.OK;
        }

        /// <summary>
        /// A missing file does nothing; delete failures are logged and swallowed, so the caller
        /// gets no signal that the file may remain.
        /// </summary>
        public void DeleteLocalFile() {
            // Remove local copy
            if (File.Exists(localFile)) {
                try {
                    File.Delete(localFile);
                } catch (UnauthorizedAccessException exception) {
                    log.Error("Unable to delete file", exception);
                } catch (IOException exception) {
                    log.Error("Unable to delete file", exception);
                }
            }
        }

        public bool DiskHasSpace() {
            try {
                DriveInfo drive = new DriveInfo(Path.GetPathRoot(localFile));
                // Compares against the declared size only; with fileSize 0 any readable drive
                // passes.
                return drive.AvailableFreeSpace >= fileSize;
            } catch (ArgumentException exception) {
                // DriveInfo throws this for a root that isn't a drive letter, such as a network
                // share path; that case is reported as no space.
                log.Error("Unable to calculate free disk space", exception);
                return false;
            }
        }

        /// <summary>
        /// Returns the drive holding LocalFile, or null when DriveInfo rejects its root, as in
        /// DiskHasSpace.
        /// </summary>
        public DriveInfo GetPackageDrive() {
            try {
                return new DriveInfo(Path.GetPathRoot(localFile));
            } catch (ArgumentException exception) {
                log.Error("Unable to get drive info", exception);
                return null;
            }
        }

        public long FileSize {
            get { return fileSize; }
        }

        public string LocalFile {
            get { return localFile; }
        }

        public bool ManualMode {
            get { return manualMode; }
        }

        public string RemoteFile {
            get { return remoteFile; }
        }

        public string SessionKey {
            get { return sessionKey; }
        }

        public FIASCOVersion Version {
            get { return version; }
        }
    }
}
