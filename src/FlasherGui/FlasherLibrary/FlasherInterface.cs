/*
 * Shared contract and types for the flasher wrappers: the boot choices for closing a device,
 * package open results, native error codes and the flashing progress callback. FlasherLib and
 * FlasherLib_Old both implement IFlasherLib.
 */
using System;
using System.ComponentModel;

namespace FlasherGui.FlasherLibrary {
    public enum BootOptions {
        None = 0,
        BootDevice,
        RebootDevice,
        ResetDevice
    }

    public enum FIASCOOpenResult {
        Error = 0,
        Incompatible = 1,
        OK = 2
    }

    public enum FlasherLibErrorCode {
        UnknownError = -1,
        NoError = 0,
        NoDeviceDetected,
        NoDeviceDescription,
        InvalidPackage,
        FileError,
        OutOfMemory,
        OperationCancelled,
        WriteFailed,
        SoftwareUpdateFailed,
        BootFailed,
        UnsupportedVariant,
        ClockMaladjusted,
        OutOfDiskSpace,
        TooManyFailures,
        /// <summary>
        /// Set explicitly: the run before it ends at 13, so 14 has no name, and a native 14 becomes
        /// an unnamed value when cast.
        /// </summary>
        UnsupportedPackage = 15,
    }

    /// <summary>
    /// FlasherLib computes totalProgress as a percentage of all images; the return value is handed
    /// back to the native flash call.
    /// </summary>
    public delegate bool FlasherProgress(double totalProgress, double imageProgress);

    public interface IFlasherLib : IDisposable {
        string DeviceHWVer { get; }
        string DeviceHWRev { get; }
        string DeviceName { get; }
        FIASCOVersion DeviceSWVersion { get; }
        FlasherLibErrorCode LastError { get; }
        string PackageFile { get; }
        FIASCOVersion PackageVersion { get; }
        void CloseDevice(BootOptions boot);
        void ClosePackage();
        bool DetectDevice();
        bool FlashSystem(FlasherProgress progressCallback);
        bool OpenPackage(string filename, ProgressChangedEventHandler progressHandler, RunWorkerCompletedEventHandler completedHandler);
    }
}
