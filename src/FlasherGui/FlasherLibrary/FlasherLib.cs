/*
 * Wraps the native flasher library: it detects a device in update mode, opens a firmware package
 * in the background, and writes the package's images to the device. DetectDevice should run first,
 * because OpenPackage hands the detected hardware version, revision and software variant to the
 * library to select matching images. FlashSystem comes next, then CloseDevice or Dispose. The
 * native side reports back through delegates: ImageHandler fills the images table while a package
 * is queried, and ErrorHandler records the first error since the last ResetError. Device and
 * package are each held as a native handle, with IntPtr.Zero meaning none.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using log4net;

namespace FlasherGui.FlasherLibrary {
    public class FlasherLib : IFlasherLib {
        /// <summary>
        /// Order in which FlashSystem writes images; Cold and Invalid are not listed, so images of
        /// those types are stored but never flashed.
        /// </summary>
        private static readonly ImageType[] imageFlashOrder = {
            ImageType.BL_Primary,
            ImageType.BL_Secondary,
            ImageType.Config,
            ImageType.Kernel,
            ImageType.InitFS,
            ImageType.RootFS
        };

        private static ILog log = LogManager.GetLogger(typeof(FlasherLib));

        // Dynamic source
        private IntPtr deviceHandle;
        private string deviceHWRev;
        private string deviceHWVer;
        /// <summary>
        /// Passed to QueryPackageImages; DetectDevice reads it from the device or derives it from
        /// the software version string.
        /// </summary>
        private string deviceSoftwareVariant;
        private FIASCOVersion deviceSWVersion;
        private string deviceName;
        /// <summary>
        /// The listener delegates are held in fields so they stay reachable as long as the native
        /// library may call them; a delegate reclaimed by the garbage collector would leave the
        /// library holding a dead callback.
        /// </summary>
        private DebugListener debugHandler;
        private ErrorListener errorHandler;
        private ImageListener imageHandler;
        /// <summary>
        /// Keyed by image type; ImageHandler fills it during DoOpenPackage and FlashSystem reads
        /// it. It is null until a package has been opened.
        /// </summary>
        private Dictionary<ImageType, ImageInfo> images;
        private string packageFile;
        private IntPtr packageHandle;
        private FIASCOVersion packageVersion;
        /// <summary>
        /// Holds only the first reported error since ResetError; see ErrorHandler.
        /// </summary>
        private FlasherLibErrorCode lastError;
        private TraceListener traceHandler;

        private delegate void DebugListener(string message);
        private delegate void ErrorListener(int code, string message);
        private delegate void ImageListener(IntPtr imageHandle);
        private delegate void TraceListener(string source, string message);

        /// <summary>
        /// ANSI marshaling applies to every string and StringBuilder argument of these entry
        /// points; the query functions write into a caller buffer of the given length, and this
        /// class treats a false return as failure.
        /// </summary>
        [DllImport("flasher.dll", CharSet = CharSet.Ansi, EntryPoint = "AttachDebugListener")]
        private static extern void Dll_AttachDebugListener(DebugListener listener);
        [DllImport("flasher.dll", CharSet = CharSet.Ansi, EntryPoint = "DetachDebugistener")]
        private static extern void Dll_DetachDebugListener();

        [DllImport("flasher.dll", CharSet = CharSet.Ansi, EntryPoint = "AttachErrorListener")]
        private static extern void Dll_AttachErrorListener(ErrorListener listener);
        [DllImport("flasher.dll", CharSet = CharSet.Ansi, EntryPoint = "DetachErrorListener")]
        private static extern void Dll_DetachErrorListener();

        [DllImport("flasher.dll", CharSet = CharSet.Ansi, EntryPoint = "AttachTraceListener")]
        private static extern void Dll_AttachTraceListener(TraceListener listener);
        [DllImport("flasher.dll", CharSet = CharSet.Ansi, EntryPoint = "DetachTraceListener")]
        private static extern void Dll_DetachTraceListener();

        [DllImport("flasher.dll", CharSet = CharSet.Ansi, EntryPoint = "OpenDevice")]
        private static extern IntPtr Dll_OpenDevice();
        [DllImport("flasher.dll", CharSet = CharSet.Ansi, EntryPoint = "CloseDevice")]
        private static extern void Dll_CloseDevice(IntPtr handle, int boot);
        [DllImport("flasher.dll", CharSet = CharSet.Ansi, EntryPoint = "QueryDeviceStatus")]
        private static extern bool Dll_QueryDeviceStatus(IntPtr handle, out int status);
        [DllImport("flasher.dll", CharSet = CharSet.Ansi, EntryPoint = "QueryDeviceName")]
        private static extern bool Dll_QueryDeviceName(IntPtr handle, StringBuilder buffer, int length);
        [DllImport("flasher.dll", CharSet = CharSet.Ansi, EntryPoint = "QueryDeviceSoftware")]
        private static extern bool Dll_QueryDeviceSoftware(IntPtr handle, StringBuilder buffer, int length);
        [DllImport("flasher.dll", CharSet = CharSet.Ansi, EntryPoint = "QueryDeviceHardware")]
        private static extern bool Dll_QueryDeviceHardware(IntPtr handle, StringBuilder buffer, int length);
        [DllImport("flasher.dll", CharSet = CharSet.Ansi, EntryPoint = "QueryDeviceVariant")]
        private static extern bool Dll_QueryDeviceVariant(IntPtr handle, StringBuilder buffer, int length);
        [DllImport("flasher.dll", CharSet = CharSet.Ansi, EntryPoint = "QueryDeviceRevision")]
        private static extern bool Dll_QueryDeviceRevision(IntPtr handle, StringBuilder buffer, int length);

        [DllImport("flasher.dll", CharSet = CharSet.Ansi, EntryPoint = "FlashDeviceImage")]
        private static extern bool Dll_FlashDeviceImage(IntPtr device, IntPtr image, ProgressListener progressListener);
        [DllImport("flasher.dll", CharSet = CharSet.Ansi, EntryPoint = "UpdateDeviceSoftware")]
        private static extern bool Dll_UpdateDeviceSoftware(IntPtr device, IntPtr image);
        [DllImport("flasher.dll", CharSet = CharSet.Ansi, EntryPoint = "QueryDeviceSoftwareVariant")]
        private static extern bool Dll_QueryDeviceSoftwareVariant(IntPtr handle, StringBuilder buffer, int length);

        [DllImport("flasher.dll", CharSet = CharSet.Ansi, EntryPoint = "OpenPackage")]
        private static extern IntPtr Dll_OpenPackage(string filename, ProgressListener listener);
        [DllImport("flasher.dll", CharSet = CharSet.Ansi, EntryPoint = "ClosePackage")]
        private static extern void Dll_ClosePackage(IntPtr handle);
        [DllImport("flasher.dll", CharSet = CharSet.Ansi, EntryPoint = "QueryPackageVersion")]
        private static extern bool Dll_QueryPackageVersion(IntPtr handle, StringBuilder buffer, int length);
        [DllImport("flasher.dll", CharSet = CharSet.Ansi, EntryPoint = "QueryPackageVariant")]
        private static extern bool Dll_QueryPackageVariant(IntPtr handle, StringBuilder buffer, int length);
        /// <summary>
        /// This class reads the images table right after the call returns, so it relies on the
        /// callback running once per matching image during the call.
        /// </summary>
        [DllImport("flasher.dll", CharSet = CharSet.Ansi, EntryPoint = "QueryPackageImages")]
        private static extern bool Dll_QueryPackageImages(IntPtr handle, string HWID, string HWRev, string SoftwareVariant,
            ImageListener imageCallback);

        [DllImport("flasher.dll", CharSet = CharSet.Ansi, EntryPoint = "QueryImageType")]
        private static extern bool Dll_QueryImageType(IntPtr handle, out int output);
        [DllImport("flasher.dll", CharSet = CharSet.Ansi, EntryPoint = "QueryImageSize")]
        private static extern bool Dll_QueryImageSize(IntPtr handle, out int output);
        /// <summary>
        /// SetRDMode ignores the return value.
        /// </summary>
        [DllImport("flasher.dll", CharSet = CharSet.Ansi, EntryPoint = "SetRDMode")]
        private static extern int Dll_SetRDMode(IntPtr handle, bool enable);


        public string DeviceHWRev {
            get { return deviceHWRev; }
        }

        public string DeviceHWVer {
            get { return deviceHWVer; }
        }

        public string DeviceName {
            get { return deviceName; }
        }

        public FIASCOVersion DeviceSWVersion {
            get { return deviceSWVersion; }
        }

        public FlasherLibErrorCode LastError {
            get { return lastError; }
        }

        public string PackageFile {
            get { return packageFile; }
        }

        public FIASCOVersion PackageVersion {
            get { return packageVersion; }
        }

        /// <summary>
        /// The native listeners are attached here, so library errors and logs reach this instance
        /// from construction on; a missing or mismatched DLL is only logged, and the object is
        /// still built.
        /// </summary>
        public FlasherLib() {
            this.debugHandler = new DebugListener(DebugHandler);
            this.errorHandler = new ErrorListener(ErrorHandler);
            this.imageHandler = new ImageListener(ImageHandler);
            this.traceHandler = new TraceListener(TraceHandler);

            this.deviceHandle = IntPtr.Zero;
            this.deviceHWRev = null;
            this.deviceHWVer = null;
            this.deviceName = null;
            this.lastError = FlasherLibErrorCode.NoError;
            this.images = null;
            this.packageFile = null;
            this.packageHandle = IntPtr.Zero;
            this.packageVersion = null;

            try {
                Dll_AttachErrorListener(this.errorHandler);
                Dll_AttachDebugListener(this.debugHandler);
                Dll_AttachTraceListener(this.traceHandler);
            } catch (DllNotFoundException exception) {
                log.Error("DLL not found", exception);
            } catch (EntryPointNotFoundException exception) {
                log.Error("Invalid DLL", exception);
            }
        }

        /// <summary>
        /// BootOptions goes to the library as its integer value, with None as 0. Only deviceName is
        /// reset here; the other device fields keep their last values.
        /// </summary>
        public void CloseDevice(BootOptions boot) {
            log.Debug("Closing device");
            if (deviceHandle != IntPtr.Zero) {
                Dll_CloseDevice(deviceHandle, (int)boot);
                deviceHandle = IntPtr.Zero;
            }
            deviceName = null;
        }

        /// <summary>
        /// Releases the native package. The images table and packageVersion stay in place, but
        /// IsValidPackage reports false once the handle is zero.
        /// </summary>
        public void ClosePackage() {
            log.Debug("Closing package");
            if (packageHandle != IntPtr.Zero) {
                Dll_ClosePackage(packageHandle);
                packageHandle = IntPtr.Zero;
            }
            packageFile = null;
        }

        /// <summary>
        /// Does nothing when no device is open.
        /// </summary>
        public void SetRDMode(bool Enable)
        {
            if (deviceHandle != IntPtr.Zero)
            {
                log.Debug("Set RD Mode");
                Dll_SetRDMode(deviceHandle, Enable);
            }
        }


        public bool DetectDevice() {
            log.Debug("Detecting device");

            this.ResetError();

            int status = 0;
            // A live handle whose status query succeeds is reused without re-reading any device
            // information; the returned status value itself is not checked.
            if ((this.deviceHandle != IntPtr.Zero) &&
                Dll_QueryDeviceStatus(this.deviceHandle, out status)) {
                log.Debug("Already detected and OK");
                return true;
            }

            // One 1024-character buffer is shared by all queries and emptied between them, so
            // Length restarts at zero while Capacity stays 1024.
            StringBuilder buffer = new StringBuilder(1024);
            try {
                // A handle whose device no longer answers is closed before a new one is opened.
                if (this.deviceHandle != IntPtr.Zero) {
                    CloseDevice(BootOptions.None);
                }
                deviceHandle = Dll_OpenDevice();
                if (deviceHandle == IntPtr.Zero) {
                    // No device is attached; the method returns false with deviceHandle already
                    // zero.
                    return false;
                }

                if (Dll_QueryDeviceName(deviceHandle, buffer, buffer.Capacity)) {
                    deviceName = buffer.ToString();
                    log.Info("Device returned name: " + deviceName);
                    if (deviceName != null) {
                        // Dropping the suffix makes DeviceName the same whether or not the device
                        // reports it.
                        deviceName = deviceName.Replace(" (Update mode)", string.Empty);
                    }
                } else {
                    deviceName = null;
                }
                buffer.Remove(0, buffer.Length);

                // The hardware and revision queries' return values are ignored; the buffer was
                // emptied first, so a failed query is expected to leave an empty string.
                Dll_QueryDeviceHardware(deviceHandle, buffer, buffer.Capacity);
                deviceHWVer = buffer.ToString();
                log.Info("Device returned hardware version: " + deviceHWVer);
                buffer.Remove(0, buffer.Length);

                Dll_QueryDeviceRevision(deviceHandle, buffer, buffer.Capacity);
                deviceHWRev = buffer.ToString();
                log.Info("Device returned hardware revision: " + deviceHWRev);
                buffer.Remove(0, buffer.Length);

                // Empty means unknown; the software-version fallback below fills it in.
                deviceSoftwareVariant = "";
                if (Dll_QueryDeviceSoftwareVariant(deviceHandle, buffer, buffer.Capacity)) {
                    deviceSoftwareVariant = buffer.ToString();
                    log.Info("Device returned device software variant: " + deviceSoftwareVariant);
                    buffer.Remove(0, buffer.Length);
                }

                if (Dll_QueryDeviceSoftware(deviceHandle, buffer, buffer.Capacity)) {

                    deviceSWVersion = new FIASCOVersion(buffer.ToString());
                    if (deviceSoftwareVariant.Length == 0) {
                        // The derived variant drops four leading underscore-separated fields, then
                        // cuts at the next underscore. For A_B_C_D_E_F the loop leaves E_F and the
                        // cut gives E; for A_B_C the loop runs out of underscores and leaves an
                        // empty variant.
                        deviceSoftwareVariant = buffer.ToString();
                        for (int i = 0; i < 4; i++) {
                            // Strip any leading characters up to and including the first underline character
                            if (deviceSoftwareVariant.IndexOf("_") == -1) {
                                deviceSoftwareVariant = "";
                            } else {
                                deviceSoftwareVariant = deviceSoftwareVariant.Substring(deviceSoftwareVariant.IndexOf("_") + 1);
                            }
                        }
                        // Strip everything after the first underline character
                        if (deviceSoftwareVariant.Length > 0 && deviceSoftwareVariant.IndexOf("_") != -1) {
                            deviceSoftwareVariant = deviceSoftwareVariant.Substring(0, deviceSoftwareVariant.IndexOf("_"));
                        }
                    }
                    log.Info("Device returned software version: " + deviceSWVersion);
                }
                buffer.Remove(0, buffer.Length);

                // Success means a device handle was opened, even if some of the queries returned
                // nothing.
                return true;
            } catch (DllNotFoundException exception) {
                log.Error("DLL not found", exception);
                return false;
            }
        }

        public void Dispose() {
            // The device is closed with BootOptions.None, so disposing never boots or resets it.
            CloseDevice(BootOptions.None);
            ClosePackage();
            // The library must not call this instance's listeners once it is gone.
            try {
                Dll_DetachErrorListener();
                Dll_DetachDebugListener();
                Dll_DetachTraceListener();
            } catch (DllNotFoundException exception) {
                log.Error("DLL not found", exception);
            } catch (EntryPointNotFoundException exception) {
                log.Error("Invalid DLL", exception);
            }
        }

        public bool FlashSystem(FlasherProgress progressListener) {
            log.Debug("Flashing device");
            this.ResetError();

            // Images come only from a completed DoOpenPackage; without them the package counts as
            // invalid.
            if (images == null || images.Count == 0) {
                log.Error("No images to flash");
                lastError = FlasherLibErrorCode.InvalidPackage;
                return false;
            }

            if (packageVersion != null) {
                log.Info("Flashing package version " + packageVersion);
            } else {
                FileInfo file = new FileInfo(packageFile);
                log.Info("Flashing package named " + file.Name);
            }

            // Sizes are in kilobytes (see ImageHandler), so this total and flashedBytes are
            // kilobytes despite the name; the units cancel in the percentage.
            double totalImageSize = 0;
            foreach (ImageInfo image in images.Values) {
                totalImageSize += image.Size;
            }
            try {
                double flashedBytes = 0;
                // Images are written strictly in imageFlashOrder and the first failure stops the
                // run; TryToFlashImage skips types the package lacks.
                foreach (ImageType key in imageFlashOrder) {
                    if (!TryToFlashImage(key, progressListener, totalImageSize, ref flashedBytes)) {
                        return false;
                    }
                }
                // Runs only after every listed image was written; a failure here also returns
                // false.
                if (!Dll_UpdateDeviceSoftware(deviceHandle, packageHandle)) {
                    log.Error("Unable to update device software");
                    return false;
                }
            } catch (DllNotFoundException exception) {
                log.Error("DLL not found", exception);
                return false;
            } catch (EntryPointNotFoundException exception) {
                log.Error("Invalid DLL", exception);
                return false;
            }
            // After the Update and Flash is complete set the RD mode flag to 0
            SetRDMode(false);
            // RD mode is cleared only on this success path; every early return leaves it
            // unchanged.
            return true;
        }

        public bool IsValidDevice() {
            return this.deviceHandle != IntPtr.Zero;
        }

        /// <summary>
        /// A package is usable only while its handle is open and at least one image matched the
        /// device.
        /// </summary>
        public bool IsValidPackage() {
            return this.packageHandle != IntPtr.Zero && this.images != null && this.images.Count > 0;
        }

        private void DebugHandler(string message) {
            log.Debug("[FlasherLib] " + message);
        }

        /// <summary>
        /// Runs on the BackgroundWorker thread that OpenPackage starts; the outcome is a
        /// FIASCOOpenResult left in args.Result for RunWorkerCompleted.
        /// </summary>
        private void DoOpenPackage(object sender, DoWorkEventArgs args) {
            BackgroundWorker worker = sender as BackgroundWorker;

            string filename = args.Argument as string;
            IntPtr handle = Dll_OpenPackage(filename, delegate (double progress) {
                // Native progress is scaled into 0 to 90 of the worker's range, leaving 95 and 100
                // for the version and image steps; a native 50 reports as 45.
                worker.ReportProgress((int)(progress * 0.90));
                return true;
            });
            // On this path any previously open package is left untouched.
            if (handle == IntPtr.Zero) {
                log.Error("Unable to open package '" + filename + "'");
                args.Result = FIASCOOpenResult.Error;
                return;
            }

            // The package has been opened, but it's not sure it's compatible...

            ClosePackage();
            // ClosePackage above ran only after the new handle was obtained. A fresh images table
            // is created before the image query so that ImageHandler fills an empty one.
            this.images = new Dictionary<ImageType, ImageInfo>();
            this.packageVersion = null;
            this.packageFile = filename;
            this.packageHandle = handle;

            StringBuilder versionBuffer = new StringBuilder(1024);
            if (Dll_QueryPackageVersion(this.packageHandle, versionBuffer, versionBuffer.Capacity)) {
                this.packageVersion = new FIASCOVersion(versionBuffer.ToString());
                versionBuffer.Remove(0, versionBuffer.Length);
            }

            worker.ReportProgress(95);

            // The library selects images by the hardware version, revision and variant from
            // DetectDevice; these are unset if detection has not run.
            bool HWCompat = Dll_QueryPackageImages(this.packageHandle, this.DeviceHWVer, this.deviceHWRev, this.deviceSoftwareVariant, this.imageHandler);
            // A failed query reports Error, while a successful query that found no images reports
            // Incompatible below.
            if (HWCompat == false) {
                args.Result = FIASCOOpenResult.Error;
                return;
            }

            worker.ReportProgress(100);

            if (this.images.Count > 0) {
                args.Result = FIASCOOpenResult.OK;
            } else {
                args.Result = FIASCOOpenResult.Incompatible;
            }
        }

        /// <summary>
        /// The library calls this on each error. It keeps only the first code since ResetError and
        /// never records BootFailed; a code with no matching enum name is cast anyway.
        /// </summary>
        private void ErrorHandler(int code, string message) {
            log.Error("[FlasherLib] Error: (" + code + ") " + message);

            FlasherLibErrorCode ecode = (FlasherLibErrorCode)code;
            if ((lastError == FlasherLibErrorCode.NoError) && (ecode != FlasherLibErrorCode.BootFailed)) {
                lastError = ecode;
            }
        }
        /// <summary>
        /// Called once per image during Dll_QueryPackageImages. Images whose type or size can't be
        /// read, unknown types, and repeats of a type already stored are skipped, so the first
        /// image of each type wins.
        /// </summary>
        private void ImageHandler(IntPtr imageHandle) {
            int value = (int)ImageType.Invalid;
            if (!Dll_QueryImageType(imageHandle, out value)) {
                log.Error("Unable to query image type");
                return;
            }
            if (!Enum.IsDefined(typeof(ImageType), value)) {
                log.Warn("Skipping unknown image with type " + value);
                return;
            }
            ImageType type = (ImageType)value;
            log.Info("Found image '" + type + "'");

            if (images.ContainsKey(type)) {
                log.Warn("Discarding duplicate image");
                return;
            }

            int size = 0;
            if (!Dll_QueryImageSize(imageHandle, out size)) {
                log.Error("Unable to query image size");
                return;
            }

            // Size is kept in whole kilobytes by integer division: 1,536,000 bytes becomes 1500
            // and 1023 bytes becomes 0. The handle is stored as given and passed to
            // FlashDeviceImage later.
            images.Add(type, new ImageInfo(imageHandle, size / 1024));
        }

        /// <summary>
        /// Returns false only when the file is missing. True means the background open has started;
        /// the real outcome reaches completedHandler as a FIASCOOpenResult in Result.
        /// </summary>
        public bool OpenPackage(string filename, ProgressChangedEventHandler progressHandler, RunWorkerCompletedEventHandler completedHandler) {
            log.Debug("Opening package");
            this.ResetError();

            if (!File.Exists(filename)) {
                log.Error("File '" + filename + " 'not found");
                return false;
            }

            log.Info("Opening package '" + new FileInfo(filename).Name + "'");
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            if (progressHandler != null) {
                // BackgroundWorker raises ProgressChanged and RunWorkerCompleted through the
                // synchronization context that is current when RunWorkerAsync is called, such as
                // the UI thread.
                worker.ProgressChanged += progressHandler;
            }
            if (completedHandler != null) {
                worker.RunWorkerCompleted += completedHandler;
            }
            worker.DoWork += new DoWorkEventHandler(this.DoOpenPackage);
            // All handlers are attached before the start, so no report arrives before its handler.
            worker.RunWorkerAsync(filename);
            return true;
        }

        /// <summary>
        /// DetectDevice, FlashSystem and OpenPackage call this first, so LastError covers only the
        /// operation that just ran.
        /// </summary>
        public void ResetError() {
            this.lastError = FlasherLibErrorCode.NoError;
        }

        private void TraceHandler(string source, string message) {
            log.Info("[FlasherLib] " + source + ": " + message);
        }

        /// <summary>
        /// A type the package lacks counts as success. flashedBytes carries the running kilobyte
        /// total across calls from FlashSystem.
        /// </summary>
        private bool TryToFlashImage(ImageType type, FlasherProgress progressListener, double totalImageSize, ref double flashedBytes) {
            if (!images.ContainsKey(type)) {
                return true;
            }

            log.Info("Flashing image '" + type + "'");
            ImageInfo info = images[type];
            // A ref parameter can't be used inside an anonymous method, so the total so far is
            // copied into a local the callback can capture.
            double flashedBytesBefore = flashedBytes;
            if (!Dll_FlashDeviceImage(deviceHandle, info.Handle, delegate (double imageProgress) {
                // Overall percent, for example with images of 300 and 100 KB and the second at 50:
                // (300 + 50 * 100 / 100) * 100 / 400 = 87.5. The listener's return value goes back
                // to the library.
                double totalProgress = ((flashedBytesBefore + imageProgress * info.Size / 100.0) * 100.0 / totalImageSize);
                return progressListener(totalProgress, imageProgress);
            })) {
                log.Error("Unable to flash image '" + type + "'");
                return false;
            }
            // The running total grows only after a successful write.
            flashedBytes += info.Size;
            return true;
        }


        /// <summary>
        /// Holds one image's handle into the open package and its size in kilobytes.
        /// </summary>
        private class ImageInfo {
            private IntPtr handle;
            private int size;

            public ImageInfo(IntPtr handle, int size) {
                this.handle = handle;
                this.size = size;
            }

            public IntPtr Handle {
                get { return handle; }
            }

            public int Size {
                get { return size; }
            }
        }
    }
}
