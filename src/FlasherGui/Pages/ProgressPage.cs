/*
 * Downloads a package file and then flashes it to a device through FlasherLib, or flashes at once
 * in manual mode. OnPageActivated picks the path; DownloadStart runs downloadFiascoFileThread on
 * its own background thread, which blocks in ServerLib.downloadFiascofile and sends progress,
 * results and errors to the UI thread through the delegate fields and Control.Invoke. On an OK
 * result the package is opened and FlashStart runs a BackgroundWorker whose Flash method calls
 * FlashSystem and reports progress in thousandths. FlashCompleted calls NextClicked, and
 * OnNextClicked picks the success page or an error from the outcome Flash stored in
 * typicalSuccess. dlStartTime is shared state: it times each download attempt and is then reset to
 * time the flash.
 */
using FlasherGui;
using FlasherGui.FlasherLibrary;
using FlasherGui.Properties;
using FlasherGui.ServerLibrary;

using log4net;

using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace FlasherGui.Pages
{
    /// <summary>
    /// Default wizard page for Downloading status.
    /// </summary>
    public class ProgressPage : WizardPage
    {
        private static ILog log = LogManager.GetLogger(typeof(ProgressPage));

        /// <summary>
        /// Supplies the page title and the flash phase labels; InitializeComponent declares a local
        /// of the same name that hides this field inside that method.
        /// </summary>
        private static ResourceManager resources = new ResourceManager("FlasherGui.Pages.ProgressPageStrings", typeof(ProgressPage).Assembly);

        private Panel downloadPanel;
        private Label dlProgressLab;
        private ProgressBar dlProgressBar;
        private ProgressBar flashProgressBar;
        private Panel flashPanel;
        private Label flashProgressLab;
        /// <summary>
        /// Runs at a 10000 ms interval; DownloadProgressChanged restarts it on every event, and its
        /// tick only stops it.
        /// </summary>
        private System.Windows.Forms.Timer downloadTimer;
        private IContainer components;
        private Button dlRetryBtn;
        private Label dlTimeLab;
        private Label dlStatusLab;
        private Label flashStatusLab;
        private Label flashTimeLab;
        private PictureBox importantImg;
        private Label waitLab;
        private Label infoLab;
        private Label dlLab;
        private Label flashLab;
        /// <summary>
        /// One instance per page, reused by every download attempt and every retry.
        /// </summary>
        private ServerLib serverLib;

        /// <summary>
        /// Bound once in the constructor; the download thread passes these to Invoke, so they must
        /// be set before DownloadStart runs.
        /// </summary>
        public DownloadListenerDelegate m_DownloadListenerDelegate;
        public DownloadFileCompletedDelegate m_DownloadFileCompletedDelegate;
        public DownloadSessionIdDelegate m_DownloadSessionIdDelegate;
        public setDownloadErrorStatusDelegate m_setDownloadErrorStatusDelegate;

        public delegate void DownloadFileCompletedDelegate();

        public delegate void DownloadListenerDelegate(uint dwStatus, uint downloaded, uint overAll);

        /// <summary>
        /// The result decides a retry: 0 makes downloadFiascoFileThread run the transfer once more.
        /// </summary>
        public delegate int DownloadSessionIdDelegate();

        public delegate void setDownloadErrorStatusDelegate(int status);

        private BackgroundWorker backgroundWorker;
        /// <summary>
        /// Environment.TickCount in milliseconds at the start of the current download attempt;
        /// FlashStart overwrites it so the same field times the flash.
        /// </summary>
        private int dlStartTime;
        /// <summary>
        /// Tick of the last time-left label update, with 0 meaning no update yet this attempt;
        /// dlPreviousTimeLeft holds the estimate then shown, in seconds.
        /// </summary>
        private ulong dlPreviousTime;
        private ulong dlPreviousTimeLeft;

        /// <summary>
        /// Written on the worker thread by Flash and read through TypicalSuccess in OnNextClicked
        /// after the worker has completed.
        /// </summary>
        private bool typicalSuccess;
        public bool TypicalSuccess
        {
            get { return typicalSuccess; }
        }

        /// <summary>
        /// Builds the layout from resources; the flash bar runs 0 to 1000 to match the tenths of a
        /// percent that Flash reports.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProgressPage));
            this.downloadPanel = new System.Windows.Forms.Panel();
            this.dlLab = new System.Windows.Forms.Label();
            this.dlTimeLab = new System.Windows.Forms.Label();
            this.dlStatusLab = new System.Windows.Forms.Label();
            this.dlRetryBtn = new System.Windows.Forms.Button();
            this.dlProgressLab = new System.Windows.Forms.Label();
            this.dlProgressBar = new System.Windows.Forms.ProgressBar();
            this.flashProgressBar = new System.Windows.Forms.ProgressBar();
            this.flashPanel = new System.Windows.Forms.Panel();
            this.flashLab = new System.Windows.Forms.Label();
            this.flashTimeLab = new System.Windows.Forms.Label();
            this.flashStatusLab = new System.Windows.Forms.Label();
            this.flashProgressLab = new System.Windows.Forms.Label();
            this.downloadTimer = new System.Windows.Forms.Timer(this.components);
            this.importantImg = new System.Windows.Forms.PictureBox();
            this.waitLab = new System.Windows.Forms.Label();
            this.infoLab = new System.Windows.Forms.Label();
            this.downloadPanel.SuspendLayout();
            this.flashPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.importantImg)).BeginInit();
            this.SuspendLayout();
            // 
            // downloadPanel
            // 
            this.downloadPanel.Controls.Add(this.dlLab);
            this.downloadPanel.Controls.Add(this.dlTimeLab);
            this.downloadPanel.Controls.Add(this.dlStatusLab);
            this.downloadPanel.Controls.Add(this.dlRetryBtn);
            this.downloadPanel.Controls.Add(this.dlProgressLab);
            this.downloadPanel.Controls.Add(this.dlProgressBar);
            resources.ApplyResources(this.downloadPanel, "downloadPanel");
            this.downloadPanel.Name = "downloadPanel";
            // 
            // dlLab
            // 
            resources.ApplyResources(this.dlLab, "dlLab");
            this.dlLab.Name = "dlLab";
            // 
            // dlTimeLab
            // 
            resources.ApplyResources(this.dlTimeLab, "dlTimeLab");
            this.dlTimeLab.Name = "dlTimeLab";
            // 
            // dlStatusLab
            // 
            resources.ApplyResources(this.dlStatusLab, "dlStatusLab");
            this.dlStatusLab.Name = "dlStatusLab";
            // 
            // dlRetryBtn
            // 
            resources.ApplyResources(this.dlRetryBtn, "dlRetryBtn");
            this.dlRetryBtn.BackColor = System.Drawing.SystemColors.Control;
            this.dlRetryBtn.Name = "dlRetryBtn";
            this.dlRetryBtn.UseVisualStyleBackColor = false;
            this.dlRetryBtn.Click += new System.EventHandler(this.dlRetryBtn_Click);
            // 
            // dlProgressLab
            // 
            resources.ApplyResources(this.dlProgressLab, "dlProgressLab");
            this.dlProgressLab.Name = "dlProgressLab";
            // 
            // dlProgressBar
            // 
            resources.ApplyResources(this.dlProgressBar, "dlProgressBar");
            this.dlProgressBar.Name = "dlProgressBar";
            this.dlProgressBar.Step = 1;
            // 
            // flashProgressBar
            // 
            resources.ApplyResources(this.flashProgressBar, "flashProgressBar");
            this.flashProgressBar.Maximum = 1000;
            this.flashProgressBar.Name = "flashProgressBar";
            this.flashProgressBar.Step = 1;
            // 
            // flashPanel
            // 
            this.flashPanel.Controls.Add(this.flashLab);
            this.flashPanel.Controls.Add(this.flashTimeLab);
            this.flashPanel.Controls.Add(this.flashStatusLab);
            this.flashPanel.Controls.Add(this.flashProgressLab);
            this.flashPanel.Controls.Add(this.flashProgressBar);
            resources.ApplyResources(this.flashPanel, "flashPanel");
            this.flashPanel.Name = "flashPanel";
            // 
            // flashLab
            // 
            resources.ApplyResources(this.flashLab, "flashLab");
            this.flashLab.Name = "flashLab";
            // 
            // flashTimeLab
            // 
            resources.ApplyResources(this.flashTimeLab, "flashTimeLab");
            this.flashTimeLab.Name = "flashTimeLab";
            // 
            // flashStatusLab
            // 
            resources.ApplyResources(this.flashStatusLab, "flashStatusLab");
            this.flashStatusLab.Name = "flashStatusLab";
            // 
            // flashProgressLab
            // 
            resources.ApplyResources(this.flashProgressLab, "flashProgressLab");
            this.flashProgressLab.Name = "flashProgressLab";
            // 
            // downloadTimer
            // 
            this.downloadTimer.Interval = 10000;
            this.downloadTimer.Tick += new System.EventHandler(this.downloadTimer_Tick);
            // 
            // importantImg
            // 
            this.importantImg.BackgroundImage = global::FlasherGui.Properties.Resources.important_image;
            resources.ApplyResources(this.importantImg, "importantImg");
            this.importantImg.Name = "importantImg";
            this.importantImg.TabStop = false;
            // 
            // waitLab
            // 
            resources.ApplyResources(this.waitLab, "waitLab");
            this.waitLab.Name = "waitLab";
            // 
            // infoLab
            // 
            resources.ApplyResources(this.infoLab, "infoLab");
            this.infoLab.Name = "infoLab";
            // 
            // ProgressPage
            // 
            this.Controls.Add(this.infoLab);
            this.Controls.Add(this.waitLab);
            this.Controls.Add(this.importantImg);
            this.Controls.Add(this.flashPanel);
            this.Controls.Add(this.downloadPanel);
            this.Name = "ProgressPage";
            this.downloadPanel.ResumeLayout(false);
            this.downloadPanel.PerformLayout();
            this.flashPanel.ResumeLayout(false);
            this.flashPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.importantImg)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Wires the worker's events and binds the four delegates to this page's handlers, so the
        /// download thread can reach the UI through Invoke.
        /// </summary>
        public ProgressPage()
        {
            InitializeComponent();

            Title = resources.GetString("title");

            backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerReportsProgress = true;
            backgroundWorker.DoWork += Flash;
            backgroundWorker.ProgressChanged += FlashProgressChanged;
            backgroundWorker.RunWorkerCompleted += FlashCompleted;

            serverLib = new ServerLib();

            m_DownloadListenerDelegate = ShowDownloadProgress;
            m_DownloadFileCompletedDelegate = FiascoFileDownloaded;
            m_DownloadSessionIdDelegate = DownloadSessionId;
            m_setDownloadErrorStatusDelegate = setDownloadErrorStatus;
        }

        protected override void OnPageActivated()
        {
            // Both buttons stay disabled while work runs; only FlashCompleted enables Next again.
            BackEnabled = false;
            NextEnabled = false;

            // With no package info nothing starts, and the page stays with Back and Next disabled.
            if (Wizard.FiascoInfo == null)
                return;

            if (!Wizard.FiascoInfo.ManualMode)
            {
                DownloadStart();
            } else
            {
                // Manual mode skips the download: the flash panel is placed at Top 60, the
                // download parts are hidden and flashing starts at once.
                flashPanel.Top = 60;
 
                downloadPanel.Visible = false;
                dlLab.Visible = false;
                flashLab.Visible = false;
                FlashStart();
            }

        }

        protected override void OnBackClicked()
        {
            Wizard.ActivatePage(WizardPageName.TypicalSummary);
        }

        protected override void OnNextClicked()
        {
            // The local file is deleted only when this page downloaded it, whether or not the
            // flash succeeded.
            if (!Wizard.FiascoInfo.ManualMode)
            {
                Wizard.FiascoInfo.DeleteLocalFile();
            }

            if (TypicalSuccess)
            {
                Wizard.ActivatePage(WizardPageName.Success);
            }
            else
            {
                Wizard.ShowFlasherLibError(new FlasherLibException(Wizard.FlasherLib.LastError));
            }
        }

        /// <summary>
        /// Runs on the UI thread through Invoke after ServerLib returns CON_ERR_OK. Only an OK open
        /// result goes on to FlashStart; any other result shows the corrupted-file text with the
        /// retry button.
        /// </summary>
        private void FiascoFileDownloaded()
        {
            downloadTimer.Stop();
            dlProgressLab.Text = Flasher.GetTimeStr(0);

            Wizard.FlasherLib.OpenPackage(Wizard.FiascoInfo.LocalFile, null, delegate (object openSender, RunWorkerCompletedEventArgs openArgs)
            {
            FIASCOOpenResult openResult = (FIASCOOpenResult)openArgs.Result;

            if (openResult != FIASCOOpenResult.OK)
            {
                dlStatusLab.Text = ProgressPageStrings.fileCorrupted;
                dlRetryBtn.Visible = true;
                return;
            }

            dlStatusLab.Text = String.Format(ProgressPageStrings.downloadComplete, Wizard.FiascoInfo.Version);
            FlashStart();
            });
        }

        /// <summary>
        /// Checks run in a fixed order: cancelled, then error, then MD5, then opening the package.
        /// A cancelled transfer is shown with the time-out text.
        /// </summary>
        private void DownloadFileCompleted(object sender, AsyncCompletedEventArgs args)
        {
            downloadTimer.Stop();
            dlProgressLab.Text = Flasher.GetTimeStr(0);

            if (args.Cancelled)
            {
                log.Info("Download cancelled");

                dlStatusLab.Text = ProgressPageStrings.timeOut;
                dlRetryBtn.Visible = true;
                return;
            }

            log.Info("FIASCO package downloaded");

            if (args.Error != null)
            {
                log.Error("Error while downloading file", args.Error);

                dlStatusLab.Text = ProgressPageStrings.transferError;
                dlRetryBtn.Visible = true;

                // The disk-space dialog appears only when the inner exception is an IOException
                // and the drive also lacks space; otherwise only the transfer error shows.
                if ((args.Error.InnerException is IOException) && !Wizard.FiascoInfo.DiskHasSpace())
                    ShowDiskSpaceError();

                dlProgressLab.Text = "-";
                return;
            }

            // The MD5 check comes before OpenPackage, so a file that fails it is never opened.
            if (Wizard.FiascoInfo.CheckMD5() != MD5Result.OK)
            {
                dlStatusLab.Text = ProgressPageStrings.fileCorrupted;
                dlProgressLab.Text = "-";
                dlRetryBtn.Visible = true;
                return;
            }

            Wizard.FlasherLib.OpenPackage(Wizard.FiascoInfo.LocalFile, null, delegate (object openSender, RunWorkerCompletedEventArgs openArgs)
            {
                FIASCOOpenResult openResult = (FIASCOOpenResult)openArgs.Result;

                if (openResult != FIASCOOpenResult.OK)
                {
                    dlStatusLab.Text = ProgressPageStrings.fileCorrupted;
                    dlRetryBtn.Visible = true;
                    return;
                }

                dlStatusLab.Text = String.Format(ProgressPageStrings.downloadComplete, Wizard.FiascoInfo.Version);
                FlashStart();
            });
        }

        /// <summary>
        /// Restarting the timer here means it ticks only after 10 seconds with no progress event.
        /// </summary>
        private void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs args)
        {
            downloadTimer.Stop();
            downloadTimer.Start();

            long total = args.TotalBytesToReceive;
            int timeElapsed = Environment.TickCount - dlStartTime;
            // Integer rate: 1,048,576 bytes after 2000 ms gives 524 bytes/ms, and a total of
            // 10,485,760 gives 10485760/524 = 20010 ms, minus 2000, over 1000 = 18 s. A rate under
            // 1 byte/ms rounds to 0 and shows "-".
            int bytesPerMs = timeElapsed > 0 ? (int)(args.BytesReceived / timeElapsed) : 0;

            // Both counts are divided by 1024 so the bar works in the same scaled units as
            // ShowDownloadProgress.
            dlProgressBar.Maximum = (int)(total / 1024);
            dlProgressBar.Value = (int)(args.BytesReceived / 1024);
            dlTimeLab.Text = FlasherStrings.timeLeft + ": " +
               (bytesPerMs > 0 ? Flasher.GetTimeStr((total / bytesPerMs - timeElapsed) / 1000) : "-");
        }

        /// <summary>
        /// Example: downloaded 5,000,000 of 20,000,000 after 10,000 ms gives 500 per ms, so the
        /// whole transfer needs 40,000 ms; minus 10,000 elapsed, over 1000, leaves 30 s.
        /// </summary>
        void ShowDownloadProgress(uint dwStatus, uint downloaded, uint overAll)
            {
            if (downloaded == 0)
                {
                dlTimeLab.Text = FlasherStrings.timeLeft + ": -";
                return;
                }

            ulong currentTime = (ulong)Environment.TickCount;
            ulong timeElapsed = currentTime - (ulong)dlStartTime;

            if (0 == timeElapsed)
                {
                return; // To avoid divide by zero. Next time it must be better.
                }

            float dataPerMs = (float)downloaded / (float)timeElapsed;

            float newTimeLeft;
            if (0 == dataPerMs)
                {
                newTimeLeft = 0f;
                }
            else
                {
                newTimeLeft = (((float)overAll / dataPerMs) - (float)timeElapsed) / 1000f;
                }

            // The label changes only when the transfer is done, on the first update of an attempt,
            // after the tick count wraps, at least 2000 ms after the last update, or when the
            // estimate falls by 2 s or more; a small rise within 2 s is not shown.
            if (overAll == downloaded || 0 == dlPreviousTime || 0 == timeElapsed || dlPreviousTime > currentTime ||
                currentTime >= dlPreviousTime + 2000 || dlPreviousTimeLeft >= (ulong)newTimeLeft + 2)
                {
                if (overAll != downloaded && 0L == (long)newTimeLeft) // Never show 0. Once download is done, it eventually is 0 regardless.
                    {
                    newTimeLeft = 1.0f;
                    }

                dlTimeLab.Text = FlasherStrings.timeLeft + ": " + ((long)newTimeLeft > 0L ? Flasher.GetTimeStr((long)newTimeLeft) : "-");
                dlPreviousTime = currentTime;
                dlPreviousTimeLeft = (ulong)newTimeLeft;
            }

            // The bar is updated on every call, even when the label is held back.
            dlProgressBar.Maximum = (int)(overAll / 1024);
            dlProgressBar.Value = (int)(downloaded / 1024);

            }
        /// <summary>
        /// Called by ServerLib on the download thread. Only CB_DOWNLOAD_FIASCO_FILE is forwarded.
        /// Invoke blocks that thread until the UI has updated. It always returns 0.
        /// </summary>
        private int DownloadListener(uint dwStatus, uint downloaded, uint overAll)
        {
            if (dwStatus == (uint)ServerLib.ECallBackDownloadStatus.CB_DOWNLOAD_FIASCO_FILE)
            {
                this.Invoke(m_DownloadListenerDelegate, dwStatus, downloaded, overAll);
            }

            return 0;
        }

        private int DownloadSessionId()
        {
            // Runs on the UI thread, since the download thread calls it through Invoke.
            return Wizard.DataFileUtils.DataFileDownloadStart(true);
        }

        /// <summary>
        /// Maps ServerLib result codes to the UI. Unlisted codes, including CON_ERR_CONNECTION_LOST,
        /// show the generic transfer error with retry. Disk-space codes show only the dialog, and
        /// the retry button stays hidden.
        /// </summary>
        private void setDownloadErrorStatus(int status)
        {
            switch (status)
            {
                case (int)ServerLib.EConnectionErrors.CON_ERR_NOT_ENOUGH_HARDDISK_SPACE:
                case (int)ServerLib.EConnectionErrors.CON_ERR_FILE_SAVE_FAIL:
                    ShowDiskSpaceError();
                    break;
                case (int)ServerLib.EConnectionErrors.CON_ERR_MD5_FAIL:
                case (int)ServerLib.EConnectionErrors.CON_ERR_FILE_DOWNLOAD_CORRUPTION:
                    dlStatusLab.Text = ProgressPageStrings.fileCorrupted;
                    dlProgressLab.Text = "-";
                    dlRetryBtn.Visible = true;
                    break;
                case (int)ServerLib.EConnectionErrors.CON_ERR_CONNECTION_FAILED:
                case (int)ServerLib.EConnectionErrors.CON_ERR_UNABLE_SEND_REQUEST:
                case (int)ServerLib.EConnectionErrors.CON_ERR_TIME_OUT_DURING_CONNECTING:
                    // Also reached by the CON_ERR_CONNECTION_FAILED that the download thread
                    // reports when a second transfer fails with an unlisted code.
                    log.Error("Unable to verify session");
                    dlStatusLab.Text = ProgressPageStrings.downloadFailed;
                    dlRetryBtn.Visible = true;
                    break;
                case (int)ServerLib.EConnectionErrors.CON_ERR_CONNECTION_CANCELED:
                case (int)ServerLib.EConnectionErrors.CON_ERR_SESSION_ID_ERR_TIMESTAMP_FAIL:
                case (int)ServerLib.EConnectionErrors.CON_ERR_SESSION_ID_ERR_HARDWARE_INVALID:
                case (int)ServerLib.EConnectionErrors.CON_ERR_SESSION_ID_ERR_MULTIPLE_ERRORS:
                case (int)ServerLib.EConnectionErrors.CON_ERR_SESSION_EXPIRED:
                case (int)ServerLib.EConnectionErrors.CON_ERR_TIME_OUT_DURING_DOWNLOADING:
                case (int)ServerLib.EConnectionErrors.CON_ERR_CANNOT_START_DOWNLOAD_NO_DATA:
                case (int)ServerLib.EConnectionErrors.CON_ERR_XML_PARSING_FAIL:
                default:
                    dlStatusLab.Text = ProgressPageStrings.transferError;
                    dlRetryBtn.Visible = true;
                    break;
            }
        }

        /// <summary>
        /// Runs on a background thread, so all UI work goes through the Invoke delegates. There are
        /// at most two transfers. An unlisted code on the first one requests a session id and
        /// retries only if that returns 0. The same on the second is reported as
        /// CON_ERR_CONNECTION_FAILED.
        /// </summary>
        private void downloadFiascoFileThread()
        {
            bool retryFileTransfer;
            // Never set to false; the loop ends only through the break below.
            bool anotherAttempt = true;

            int ret = 0; 
            int transferAttempt = 0;

            while (anotherAttempt)
            {
                log.Info(Wizard.FiascoInfo.LocalFile);

                // Reset before each attempt so the time-left estimate and its throttle start
                // fresh.
                dlStartTime = Environment.TickCount;
                retryFileTransfer = false;
                dlPreviousTime = 0;
                dlPreviousTimeLeft = 0;
                // Blocks this thread for the whole transfer; progress arrives meanwhile through
                // DownloadListener.
                ret = serverLib.downloadFiascofile(Flasher.UserAgent, new FlasherGui.ServerLibrary.DownloadListener(DownloadListener), Wizard.FiascoInfo.LocalFile);

                // Error handling
                switch (ret)
                {
                    case (int)ServerLib.EConnectionErrors.CON_ERR_OK:
                        {
                            // Invoke waits until FiascoFileDownloaded returns on the UI thread.
                            this.Invoke(m_DownloadFileCompletedDelegate);
                        } break;
                    case (int)ServerLib.EConnectionErrors.CON_ERR_CONNECTION_CANCELED:
                        // Cancelled on closing: nothing more to do.
                        break;
                    case (int)ServerLib.EConnectionErrors.CON_ERR_MD5_FAIL:
                    case (int)ServerLib.EConnectionErrors.CON_ERR_FILE_DOWNLOAD_CORRUPTION:
                    {
                        this.Invoke(m_setDownloadErrorStatusDelegate, ret);
                    }
                    break;

                    case (int)ServerLib.EConnectionErrors.CON_ERR_NOT_ENOUGH_HARDDISK_SPACE:
                    case (int)ServerLib.EConnectionErrors.CON_ERR_FILE_SAVE_FAIL:
                    {
                        this.Invoke(m_setDownloadErrorStatusDelegate, ret);
                    }
                    break;

                    case (int)ServerLib.EConnectionErrors.CON_ERR_UNABLE_SEND_REQUEST:
                    case (int)ServerLib.EConnectionErrors.CON_ERR_TIME_OUT_DURING_CONNECTING:
                    case (int)ServerLib.EConnectionErrors.CON_ERR_TIME_OUT_DURING_DOWNLOADING:
                    case (int)ServerLib.EConnectionErrors.CON_ERR_CONNECTION_LOST:
                    case (int)ServerLib.EConnectionErrors.CON_ERR_CANNOT_START_DOWNLOAD_NO_DATA:
                    case (int)ServerLib.EConnectionErrors.CON_ERR_CONNECTION_FAILED:
                    {
                        this.Invoke(m_setDownloadErrorStatusDelegate, ret);
                    }
                    break;

                    default:
                        {
                            // Trace: an unlisted code on attempt 0 asks for a session id; a 0
                            // result sets the retry flag and attempt 1 runs. An unlisted code on
                            // attempt 1 shows the download-failed text. A nonzero session result
                            // ends the thread with no status shown.
                            if (transferAttempt != 0)
                            {
                                this.Invoke(m_setDownloadErrorStatusDelegate, (int)ServerLib.EConnectionErrors.CON_ERR_CONNECTION_FAILED);
                            }
                            else
                            {
                                if ((int)this.Invoke(m_DownloadSessionIdDelegate) == 0)
                                {
                                    retryFileTransfer = true;
                                }
                            }
                        }
                        break;
                }

                if (!retryFileTransfer)
                {
                    break;
                }

                transferAttempt++;
            }
        }

        /// <summary>
        /// Also used by the retry button, so each call checks disk space again and starts a new
        /// thread; a background thread does not keep the process alive.
        /// </summary>
        private void DownloadStart()
        {
            if(!Wizard.FiascoInfo.DiskHasSpace())
            {
                ShowDiskSpaceError();
                return;
            }

            dlStatusLab.Text = ProgressPageStrings.downloading + " " + Wizard.FiascoInfo.Version;
            dlRetryBtn.Visible = false;
            dlProgressBar.Value = 0;

            Thread t = new Thread(new ThreadStart(downloadFiascoFileThread));
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// Calls NextClicked itself instead of waiting for the user, so the success or error path
        /// follows straight after flashing.
        /// </summary>
        private void FlashCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            log.Info("Flash operation completed");

            CancelEnabled = true;
            NextEnabled = true;

            NextClicked();
        }

        private void FlashProgressChanged(object sender, ProgressChangedEventArgs args)
        {
            flashProgressBar.Value = args.ProgressPercentage;

            // ProgressCallback sends null, so the status label keeps the last phase text.
            if (args.UserState != null)
            {
                flashStatusLab.Text = args.UserState.ToString();
            }

            // Centiseconds: after 60 s, timeElapsed is 6000; at 250 of 1000, 6000*1000/250 - 6000
            // = 18000, over 100 is 180, plus 1 gives 181 s. At zero progress the value passed is
            // -1.
            int timeElapsed = (Environment.TickCount - dlStartTime) / 10;
            int timeLeft = (args.ProgressPercentage > 0) ? (timeElapsed * flashProgressBar.Maximum / args.ProgressPercentage - timeElapsed) / 100 + 1 : -1;

            flashTimeLab.Text = FlasherStrings.timeLeft + ": " + Flasher.GetTimeStr(timeLeft);
        }

        private void FlashStart()
        {
            log.Info("Flash operation started");

            // Cancel stays off while flashing; FlashCompleted turns it on again.
            CancelEnabled = false;
            downloadPanel.Enabled = false;
            flashPanel.Enabled = true;

 
            infoLab.Visible = true;
            importantImg.Visible = true;

            flashProgressBar.Value = 0;
            dlStartTime = Environment.TickCount;

            // RunWorkerAsync throws InvalidOperationException if the worker is still busy.
            backgroundWorker.RunWorkerAsync();
        }

        // Runs on thread!
        private void Flash(object sender, DoWorkEventArgs args)
        {
            log.Info("Flashing device");

            // Progress values here are thousandths, matching the flash bar's Maximum of 1000.
            backgroundWorker.ReportProgress(0, resources.GetString("progressLabel.Typical"));
            typicalSuccess = Wizard.FlasherLib.FlashSystem(ProgressCallback);

            if (typicalSuccess)
            {
                log.Info("Flash successful; booting");
            }
            else
            {
                log.Warn("Flash failed");
            }

            // The package and device are closed after every flash attempt, whether it succeeded or
            // failed.
            Wizard.FlasherLib.ClosePackage();
            Wizard.FlasherLib.CloseDevice(BootOptions.BootDevice);

            // The final 1000 fills the bar before FlashCompleted runs.
            backgroundWorker.ReportProgress(1000, resources.GetString("progressLabel.FlashDone"));
        }

        private bool ProgressCallback(double totalProgress, double imageProgress)
        {
            // A totalProgress of 45.6 becomes 456 of the bar's 1000; returning true lets
            // FlashSystem go on.
            backgroundWorker.ReportProgress((int)(totalProgress * 10), null);

            return true; // Never cancel
        }

        private void ShowDiskSpaceError()
        {
            DriveInfo drive = Wizard.FiascoInfo.GetPackageDrive();

            if (drive != null)
            {
                // Shifting right by 20 turns bytes into MiB: 1,572,864,000 bytes becomes 1500.
                Wizard.ShowFlasherLibError(new FlasherLibException_OutOfDiskSpace((Wizard.FiascoInfo.FileSize >> 20), (drive.AvailableFreeSpace >> 20), drive.Name));
            }
            else
            {
                Wizard.ShowFlasherLibError(new FlasherLibException_UnknownError());
            }
        }

        private void downloadTimer_Tick(object sender, System.EventArgs e)
        {
            downloadTimer.Stop();
        }

        private void dlRetryBtn_Click(object sender, System.EventArgs e)
        {
            // Runs the whole DownloadStart again, with the disk check and a new download thread.
            DownloadStart();
        }

    }
}
