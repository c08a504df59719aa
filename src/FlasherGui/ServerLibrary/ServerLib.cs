/*
 * Wraps the native ServerLib.dll download library in managed methods. Each method copies its
 * string arguments into StringBuilder buffers, calls the matching native entry point and hands
 * back the native Int32 result, which callers compare against EConnectionErrors. The WF path calls
 * downloadWFInformation, which reads the version once the native call returns OK, and then
 * downloadWFfile. The Fiasco path calls downloadFiascoInformation, then the getFiasco* getters,
 * then downloadFiascofile. The static closingAProgram flag links downloadFiascofile and
 * cancelPossibleFiascoFileDownloading so that only one of them sends the Fiasco end request.
 */
using System;
using System.Threading;
using System.Text;
using System.Runtime.InteropServices;
using log4net;

namespace FlasherGui.ServerLibrary
{
    class ServerLib
    {
        /// <summary>
        /// Native return codes are compared against these values cast to int, so their order fixes
        /// the numbers. INTERNAL_ERROR is -1 and OK is 0; each later member is one more, so
        /// CONNECTION_CANCELED is 5, SESSION_EXPIRED is 16 and CONNECTION_FAILED is 17.
        /// </summary>
        public enum EConnectionErrors
        {
            CON_ERR_INTERNAL_ERROR = -1,
            CON_ERR_OK,
            CON_ERR_UNABLE_SEND_REQUEST,
            CON_ERR_TIME_OUT_DURING_CONNECTING,
            CON_ERR_TIME_OUT_DURING_DOWNLOADING,
            CON_ERR_CONNECTION_LOST,
            CON_ERR_CONNECTION_CANCELED,
            CON_ERR_NOT_ENOUGH_HARDDISK_SPACE,
            CON_ERR_MD5_FAIL,
            CON_ERR_XML_PARSING_FAIL,
            CON_ERR_FILE_DOWNLOAD_CORRUPTION,
            CON_ERR_CANNOT_START_DOWNLOAD_NO_DATA,
            CON_ERR_FILE_SAVE_FAIL,
            CON_ERR_SESSION_ID_ERR_TIMESTAMP_FAIL,
            CON_ERR_SESSION_ID_ERR_TOO_MANY_FAILED_LOGIN,
            CON_ERR_SESSION_ID_ERR_HARDWARE_INVALID,
            CON_ERR_SESSION_ID_ERR_MULTIPLE_ERRORS,
            CON_ERR_SESSION_EXPIRED,
            CON_ERR_CONNECTION_FAILED,
        };

        /// <summary>
        /// Numbered 0 to 4 from CB_DOWNLOAD_WF_XML onward; nothing in this class reads these
        /// values.
        /// </summary>
        public enum ECallBackDownloadStatus
        {
            CB_DOWNLOAD_WF_XML = 0,
            CB_DOWNLOAD_WF_FILE,
            CB_USER_CANCELED_DOWNLOAD,
            CB_DOWNLOAD_FIASCO_XML,
            CB_DOWNLOAD_FIASCO_FILE
        };

        /// <summary>
        /// setProxyServer takes a plain Int32, so a caller passes one of these values cast to int:
        /// 0 for auto, 1 for direct, 2 for proxy.
        /// </summary>
        public enum ConnectionToProxyServerStyle
        {
            PROXY_AUTO_PROXY_CONNECTION = 0,
            PROXY_DIRECT_CONNECTION, 
            PROXY_PROXY_CONNECTION, 
        };

        /// <summary>
        /// With CharSet.Unicode each StringBuilder is marshalled as a writable UTF-16 buffer whose
        /// size is the builder's capacity, so every wrapper below sizes its builders before the
        /// call.
        /// </summary>
        [DllImport("ServerLib.dll", EntryPoint = "DownloadWFGUIinfo", CharSet = CharSet.Unicode)]
        static extern Int32 DllDownloadWFGUIinfo(DownloadListener progress, 
                                                                StringBuilder userAgent);
        
        /// <summary>
        /// The native code writes into the caller's buffer; the Int32 length argument gives the
        /// native side the buffer size.
        /// </summary>
        [DllImport("ServerLib.dll", EntryPoint = "GetWFGUIversion", CharSet = CharSet.Unicode)]
        static extern UInt32 DLLGetWFGUIversion(StringBuilder buffer, Int32 length);

        [DllImport("ServerLib.dll", EntryPoint = "GetWFGUIsize", CharSet = CharSet.Unicode)]
        static extern UInt32 DLLGetWFGUIsize(StringBuilder buffer, Int32 length);

        [DllImport("ServerLib.dll", EntryPoint = "DownloadWFGUIfile", CharSet = CharSet.Unicode)]
        static extern Int32 DllDownloadWFGUIfile(DownloadListener progress, 
                                                                StringBuilder userAgent,
                                                                StringBuilder saveFileName);

        [DllImport("ServerLib.dll", EntryPoint = "SetCancelConnection", CharSet = CharSet.Unicode)]
        static extern bool DllSetCancelConnection();

        ///////Fiasko part
        [DllImport("ServerLib.dll", EntryPoint = "DownloadFiascoInfo", CharSet = CharSet.Unicode)]
        static extern Int32 DllDownloadFiascoInfo(DownloadListener progress,
                                                                StringBuilder userAgent,
                                                                StringBuilder SWVer, 
                                                                StringBuilder HWVer, 
                                                                StringBuilder HWRev);

        [DllImport("ServerLib.dll", EntryPoint = "GetFiascoSize", CharSet = CharSet.Unicode)]
        static extern UInt32 DLLGetFiascoSize(StringBuilder buffer, Int32 length);

        [DllImport("ServerLib.dll", EntryPoint = "GetFiascoName", CharSet = CharSet.Unicode)]
        static extern UInt32 DLLGetFiascoName(StringBuilder buffer, Int32 length);

        [DllImport("ServerLib.dll", EntryPoint = "GetFiascoVersion", CharSet = CharSet.Unicode)]
        static extern UInt32 DLLGetFiascoVersion(StringBuilder buffer, Int32 length);

        [DllImport("ServerLib.dll", EntryPoint = "DownloadFiascoFile", CharSet = CharSet.Unicode)]
        static extern Int32 DllDownloadFiascoFile(DownloadListener progress, 
                                                                StringBuilder userAgent, 
                                                                StringBuilder saveFileName);

        [DllImport("ServerLib.dll", EntryPoint = "SendFiascoEndRequest", CharSet = CharSet.Unicode)]
        static extern void DllSendFiascoEndRequest(StringBuilder userAgent, StringBuilder statusMessage);

        [DllImport("ServerLib.dll", EntryPoint = "GetSessionIdError", CharSet = CharSet.Unicode)]
        static extern Int32 DllGetSessionIdError();

        [DllImport("ServerLib.dll", EntryPoint = "SetProxyServer", CharSet = CharSet.Unicode)]
        static extern void DllSetProxyServer(Int32 newProxyConnectionStyle,
                                                                StringBuilder proxyServer, 
                                                                Int32 port);

        [DllImport("ServerLib.dll", EntryPoint = "SetServerURI", CharSet = CharSet.Unicode)]
        static extern void DllSetServerURI(StringBuilder site, 
                                                                StringBuilder path);

        [DllImport("ServerLib.dll", EntryPoint = "GetFiascoFileDownloading", CharSet = CharSet.Unicode)]
        static extern Int32 DllGetFiascoFileDownloading();

        /// <summary>
        /// Passes straight to the native cancel. Unlike cancelPossibleFiascoFileDownloading, it
        /// neither sets closingAProgram nor sends an end request.
        /// </summary>
        public void SetCancelConnection()
        {
            DllSetCancelConnection(); 
        }

        public void setProxyServer(Int32 newProxyConnectionStyle,
                                                                string proxyServer, 
                                                                Int32 port)
        {
            // Capacity is the string length plus 5 characters. A null proxyServer throws
            // NullReferenceException here, before any native call.
            StringBuilder sbProxyServer = new StringBuilder(proxyServer.Length + 5);
            sbProxyServer.Insert(0, proxyServer);

            DllSetProxyServer(newProxyConnectionStyle, sbProxyServer, port);
        }

        public Int32 downloadWFInformation(string sUserAgent, 
                                                                DownloadListener callback, 
                                                                StringBuilder versionString)
        {
            Int32 ret;
            StringBuilder sbUserAgent = new StringBuilder(1024);
        
            // Inserting at index 0 of an empty builder copies the whole user agent into the
            // 1024-character buffer.
            sbUserAgent.Insert(0, sUserAgent);
            ret = DllDownloadWFGUIinfo(callback, sbUserAgent);
            // The version is read only after a successful info download; on any other code
            // versionString is left as the caller passed it.
            if(ret == (int)EConnectionErrors.CON_ERR_OK)
            {
                // Writes into the caller's builder with a stated length of 1023, so the caller
                // must supply a builder with at least that capacity.
                DLLGetWFGUIversion(versionString, 1023);
            }
            return ret;
        }

         public Int32 downloadWFfile(string sUserAgent, 
                                                                DownloadListener callback, 
                                                                string toSaveFileName)
        {
            StringBuilder sbUserAgent = new StringBuilder(1024);
            // The extra 10 characters give the file name buffer room beyond its own length. A null
            // toSaveFileName throws here.
            StringBuilder sbToSaveFileName = new StringBuilder(toSaveFileName.Length+10);

            sbUserAgent.Insert(0, sUserAgent);
            sbToSaveFileName.Insert(0, toSaveFileName);

            return DllDownloadWFGUIfile(callback, sbUserAgent, sbToSaveFileName);
        }

        public Int32 downloadFiascoInformation(string sUserAgent, 
                                                                DownloadListener callback, 
                                                                string SWVer, 
                                                                string HWVer, 
                                                                string HWRev)
        {
            Int32 ret;
            StringBuilder sbUserAgent = new StringBuilder(1024);
            sbUserAgent.Insert(0, sUserAgent);
            log.Info(sUserAgent);
            // Each version string gets its own buffer of length plus 10; a null SWVer, HWVer or
            // HWRev throws NullReferenceException before the native call.
            StringBuilder sbSWVer = new StringBuilder(SWVer.Length + 10);
            sbSWVer.Insert(0, SWVer);
            StringBuilder sbHWVer = new StringBuilder(HWVer.Length + 10);
            sbHWVer.Insert(0, HWVer);
            StringBuilder sbHWRev = new StringBuilder(HWRev.Length + 10);
            sbHWRev.Insert(0, HWRev);
            log.Info("SWVer" + SWVer);
            log.Info("HWVer" + HWVer);
            log.Info("HWRev" + HWRev);
            // The native return code is logged and returned unchanged; no end request is sent from
            // this method.
            ret = DllDownloadFiascoInfo(callback, sbUserAgent, sbSWVer, sbHWVer, sbHWRev);

            log.Info("rv value:" + ret.ToString());
            return ret;
        }

        public string getFiascoVersion()
        {
            // Each getter allocates 1024 characters and states that size, then returns whatever
            // text the native side left in the buffer. It returns an empty string if nothing was
            // written.
            StringBuilder sbVersion = new StringBuilder(1024);
            DLLGetFiascoVersion(sbVersion, 1024);
            return sbVersion.ToString();
        }

        public string getFiascoSize()
        {
            StringBuilder sbSize = new StringBuilder(1024);
            DLLGetFiascoSize(sbSize, 1024);
            return sbSize.ToString();
        }

        public string getFiascoName()
        {
            StringBuilder sbName = new StringBuilder(1024);
            DLLGetFiascoName(sbName, 1024);
            return sbName.ToString();
        }

        public Int32 downloadFiascofile(string sUserAgent, 
                                                                DownloadListener callback, 
                                                                string toSaveFileName)
        {
            Int32 ret;
            StringBuilder sbUserAgent = new StringBuilder(1024);
            StringBuilder sbToSaveFileName = new StringBuilder(toSaveFileName.Length + 10);
            sbUserAgent.Insert(0, sUserAgent);
            sbToSaveFileName.Insert(0, toSaveFileName);

            log.Debug("Start DllDownloadFiascoFile ");
            // Cleared before the blocking native call so that a flag left set by an earlier cancel
            // does not suppress this download's end request.
            closingAProgram = false;
            ret = DllDownloadFiascoFile(callback, sbUserAgent, sbToSaveFileName);
            StringBuilder sbStatusMessage = new StringBuilder(1024);
            log.Debug("DllDownloadFiascoFile " + ret.ToString());
            // A true flag means cancelPossibleFiascoFileDownloading ran while the native call was
            // still active and has already sent "fiascocanceled", so no second end request is
            // sent.
            if (!closingAProgram)
            {
                switch (ret)
                {
                    // Canceled (5) and session-expired (16) results send no end request.
                    case (int)EConnectionErrors.CON_ERR_CONNECTION_CANCELED:
                    case (int)EConnectionErrors.CON_ERR_SESSION_EXPIRED:
                        break;
                    
                    // For example, ret 0 sends "end". Any other code, such as 7 (MD5 fail) or -1,
                    // falls to default and sends "fiascofailed".
                    case (int)EConnectionErrors.CON_ERR_OK:
                        sbStatusMessage.Insert(0, "end");
                        DllSendFiascoEndRequest(sbUserAgent, sbStatusMessage);
                        break;
                    default:
                        sbStatusMessage.Insert(0, "fiascofailed");
                        DllSendFiascoEndRequest(sbUserAgent, sbStatusMessage);
                        break;
                }
            }

            return ret;
        }

        public void cancelPossibleFiascoFileDownloading(string sUserAgent)
        {
            StringBuilder sbStatusMessage = new StringBuilder(1024);
            StringBuilder sbUserAgent = new StringBuilder(1024);
            // Acts only when the native side returns exactly 1; any other value leaves the flag
            // and the connection untouched.
            if (DllGetFiascoFileDownloading() == 1)
            {
                // The flag is set before the native cancel, so downloadFiascofile sees it as soon
                // as its native call returns and skips its own end request.
                closingAProgram = true;
                
                sbUserAgent.Insert(0, sUserAgent);

                log.Debug("Cancel Downloading");
                DllSetCancelConnection();
                log.Debug("Canceled Downloading");
                sbStatusMessage.Insert(0, "fiascocanceled");
                DllSendFiascoEndRequest(sbUserAgent, sbStatusMessage);
                // The calling thread is blocked for 500 ms after the cancel end request has been
                // sent.
                Thread.Sleep(500);
            }
        }

        public Int32 GetSessionIdError()
        {
        	return DllGetSessionIdError();
        }

		private static ILog log = LogManager.GetLogger(typeof(ServerLib));
        /// <summary>
        /// Static, so it is shared by every ServerLib instance. It is written by both
        /// downloadFiascofile and cancelPossibleFiascoFileDownloading.
        /// </summary>
        private static bool closingAProgram = false;
    }
}
