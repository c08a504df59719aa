using System;
using System.ComponentModel;
using FlasherGui.ServerLibrary;
using log4net;

namespace FlasherGui
{
    /// <summary>
    /// Asks the update server, through ServerLib, for the firmware that fits a device. The answer
    /// is ServerLib's code; after 0 the firmware's version, name and size can be read.
    /// </summary>
    class DataFileDownloader
    {
        private static ILog log = LogManager.GetLogger(typeof(DataFileDownloader));

        public ServerLib serverLib = new ServerLib();

        /// <summary>
        /// Raised when VerifySession is done: its result is ServerError.Ok, the server's error
        /// bits, or an Exception for any other answer.
        /// </summary>
        public event RunWorkerCompletedEventHandler OperationCompletedEvent;

        public DataFileDownloader(Flasher wizard)
        {
        }

        /// <summary>
        /// Values the device did not give (null) are sent as empty strings.
        /// </summary>
        public int DownloadData(string hwVer, string hwRev, string swVersion)
        {
            return serverLib.downloadFiascoInformation(Flasher.UserAgent, null,
                swVersion ?? String.Empty, hwVer ?? String.Empty, hwRev ?? String.Empty);
        }

        public string getFiascoVersionString()
        {
            return serverLib.getFiascoVersion();
        }

        public string getFiascoNameString()
        {
            return serverLib.getFiascoName();
        }

        public string getFiascoSizeString()
        {
            return serverLib.getFiascoSize();
        }

        /// <summary>
        /// Runs the firmware request for the session on a background thread; the session itself is
        /// kept by ServerLib. Returns true once started.
        /// </summary>
        public bool VerifySession(string sessionKey, string hwVer, string hwRev, string swVersion)
        {
            log.Info("Verifying session " + sessionKey);
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += delegate (object sender, DoWorkEventArgs args)
            {
                int result = DownloadData(hwVer, hwRev, swVersion);
                switch (result)
                {
                    case (int)ServerLib.EConnectionErrors.CON_ERR_OK:
                        args.Result = ServerError.Ok;
                        break;
                    case (int)ServerLib.EConnectionErrors.CON_ERR_SESSION_ID_ERR_TIMESTAMP_FAIL:
                    case (int)ServerLib.EConnectionErrors.CON_ERR_SESSION_ID_ERR_TOO_MANY_FAILED_LOGIN:
                    case (int)ServerLib.EConnectionErrors.CON_ERR_SESSION_ID_ERR_HARDWARE_INVALID:
                    case (int)ServerLib.EConnectionErrors.CON_ERR_SESSION_ID_ERR_MULTIPLE_ERRORS:
                        args.Result = (ServerError)serverLib.GetSessionIdError();
                        break;
                    default:
                        args.Result = new Exception("Session verification failed: " + result);
                        break;
                }
            };
            if (OperationCompletedEvent != null)
            {
                worker.RunWorkerCompleted += OperationCompletedEvent;
            }
            worker.RunWorkerAsync();
            return true;
        }
    }
}
