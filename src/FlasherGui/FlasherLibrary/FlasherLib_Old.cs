/*
 * Implements IFlasherLib on an older set of flasher library entry points that flash a package
 * straight from its file name. It keeps only the detected device name and the chosen file path.
 * The hardware, software and package version queries return null, and LastError asks the library
 * on every read. Packages are not opened or checked here: OpenPackage records the path and reports
 * success, and FlashSystem passes that path to the library.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using log4net;

namespace FlasherGui.FlasherLibrary {
    public class FlasherLib_Old : IFlasherLib {
        private static ILog log = LogManager.GetLogger(typeof(FlasherLib_Old));

        // Dynamic source
        private string deviceName;
        private string packageFile;

        [DllImport("flasher.dll", CharSet = CharSet.Ansi, EntryPoint = "Boot")]
        private static extern bool DllBoot(string commandLine);

        [DllImport("flasher.dll", CharSet = CharSet.Ansi, EntryPoint = "DetectDevice")]
        private static extern bool DllDetectDevice(StringBuilder deviceName, int deviceNameLength);

        [DllImport("flasher.dll", CharSet = CharSet.Ansi, EntryPoint = "FlashOperatingSystem")]
        private static extern bool DllFlashOperatingSystem(string filename, FlasherProgress progress);

        [DllImport("flasher.dll", CharSet = CharSet.Ansi, EntryPoint = "GetLastErrorCode")]
        private static extern int DllGetLastErrorCode();

        public FlasherLib_Old() {
            deviceName = null;
        }

        public string DeviceHWRev {
            get { return null; }
        }

        public string DeviceHWVer {
            get { return null; }
        }

        public string DeviceName {
            get { return deviceName; }
        }

        public FIASCOVersion DeviceSWVersion {
            get { return null; }
        }

        public FlasherLibErrorCode LastError {
            // Each read queries the library instead of a stored field, so it reflects the
            // library's latest state.
            get { return (FlasherLibErrorCode)GetLastErrorCode(); }
        }

        public string PackageFile {
            get { return packageFile; }
        }

        public FIASCOVersion PackageVersion {
            get { return null; }
        }

        public void CloseDevice(BootOptions boot) {
            // The boot option is ignored; the library's Boot entry point runs with a null command
            // line.
            DllBoot(null);
        }

        public void ClosePackage() {
            packageFile = null;
        }

        public bool DetectDevice() {
            StringBuilder buffer = new StringBuilder(1024);
            try {
                // On success the buffer holds the device name; otherwise the name is cleared, so
                // IsValidDevice reports false.
                if (DllDetectDevice(buffer, buffer.Capacity)) {
                    deviceName = buffer.ToString();
                    return true;
                } else {
                    deviceName = null;
                    return false;
                }
            } catch (DllNotFoundException exception) {
                log.Error("Flasher.dll not found", exception);
                return false;
            }
        }

        /// <summary>
        /// Nothing to release: this class holds no native handles or listeners.
        /// </summary>
        public void Dispose() {
        }

        public bool FlashSystem(FlasherProgress progress) {
            try {
                // The caller's progress delegate goes straight to the library together with the
                // stored path.
                return DllFlashOperatingSystem(packageFile, progress);
            } catch (DllNotFoundException exception) {
                log.Error("Flasher.dll not found", exception);
                return false;
            }
        }

        public bool OpenPackage(string filename, ProgressChangedEventHandler progressListener, RunWorkerCompletedEventHandler completedHandler) {
            if (!File.Exists(filename)) {
                return false;
            }
            packageFile = filename;
            // The package is only checked when it is flashed, so the open is done at once.
            if (completedHandler != null) {
                // completedHandler runs synchronously on the caller's thread with Result OK and
                // this instance as sender; the progress listener is never called.
                completedHandler(this, new RunWorkerCompletedEventArgs(FIASCOOpenResult.OK, null, false));
            }
            return true;
        }

        #region Native calls

        public bool Boot() {
            try {
                return DllBoot(null);
            } catch (DllNotFoundException exception) {
                log.Error("Flasher.dll not found", exception);
                return false;
            }
        }

        public int GetLastErrorCode() {
            try {
                // Returns -1 when the DLL is missing, which LastError turns into UnknownError.
                return DllGetLastErrorCode();
            } catch (DllNotFoundException exception) {
                log.Error("Flasher.dll not found", exception);
                return -1;
            }
        }

        public bool IsValidDevice() {
            // Validity here only means a name has been recorded; the device is not queried again.
            return deviceName != null;
        }

        public bool IsValidPackage() {
            // Only checks that a path was recorded; its contents are first examined when it is
            // flashed.
            return packageFile != null;
        }
        #endregion
    }
}
