/*
 * Checks a server for a newer version of the application and, if the user agrees, downloads and
 * launches it. HandleDataFile starts a background thread running downloadWfThread, which gets the
 * published version string from ServerLib. HandleFlasherNode compares that string with the
 * installed ProductVersion; for a newer one it asks the user, downloads the file into
 * LocalApplicationData and hands the result code to DownloadFileCompleted, which starts the file
 * and exits. The worker thread reaches controls only through the delegate fields, marshalled with
 * Invoke, and ServerLib progress callbacks reach ShowDownloadProgress the same way. The
 * downloading and success flags are shared between the threads: they decide whether the one button
 * retries or cancels, and whether activating the page skips ahead.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using System.Resources;
using System.Xml;
using log4net;
using FlasherGui.ServerLibrary;

namespace FlasherGui.Pages
{
    public class UpdatePage : WizardPage
    {
        static ILog log = LogManager.GetLogger(typeof(UpdatePage));
        /// <summary>
        /// Source of titles, button texts and status messages; the local of the same name inside
        /// InitializeComponent hides it there.
        /// </summary>
        static ResourceManager resources = UpdatePageStrings.ResourceManager;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label timeLab;
        private System.Windows.Forms.Button cancelBtn;
        private System.Windows.Forms.ProgressBar progBar;
        private System.Windows.Forms.Label statusLab;
        private System.Windows.Forms.Label instructionLabel;
        private System.ComponentModel.BackgroundWorker backgroundWorker;
        private System.Windows.Forms.Label timeBox;
        
        /// <summary>
        /// The constructor binds these to this page's methods so that code on the download thread
        /// can run them on the UI thread with Invoke.
        /// </summary>
        public DownloadListenerDelegate m_DownloadListenerDelegate;
        public queryMessageBoxDelegate m_queryMessageBoxDelegate;
        public statusMessageDelegate m_statusMessage;
        public dataFileParsedDelegate m_dataFileParsedDelegate;
        public DownloadFileCompletedDelegate m_DownloadFileCompletedDelegate;
        public StartDownloadDelegate m_StartDownload;
        public enableButtonsDownloadingEndedDelegate m_enableButtonsDownloadingEndedDelegate;

        /// <summary>
        /// One instance serves both downloads and the cancel request, so SetCancelConnection
        /// reaches the transfer that is running.
        /// </summary>
        ServerLib serverLib;

        /// <summary>
        /// Set by HandleFlasherNode before the file download and read by the completion handlers to
        /// start the new executable.
        /// </summary>
        string    downloadedFile;

        /// <summary>
        /// Environment.TickCount in milliseconds at the start of the current download; progress
        /// estimates measure elapsed time from here.
        /// </summary>
        private int  dlStartTime;
        /// <summary>
        /// Tick of the last time-left update; 0 means nothing has been shown yet for this download,
        /// which forces the next progress call to update.
        /// </summary>
        private ulong dlPreviousTime;
        /// <summary>
        /// Seconds shown at the last update, used to let a clearly lower estimate through before
        /// two seconds have passed.
        /// </summary>
        private ulong dlPreviousTimeLeft;

        /// <summary>
        /// True while a transfer is running; OnCancelBtnClicked uses it to choose between retry and
        /// cancel.
        /// </summary>
        private bool downloading;
        /// <summary>
        /// Once set, OnPageActivated moves past this page instead of waiting on it.
        /// </summary>
        private bool success;

        public delegate void DownloadFileCompletedDelegate(int downloadReturnValue);
        public delegate void DownloadListenerDelegate(uint dwStatus, uint downloaded, uint overAll);
        public delegate void StartDownloadDelegate();
        public delegate void dataFileParsedDelegate();
        public delegate void enableButtonsDownloadingEndedDelegate();
        /// <summary>
        /// Returns the user's answer, so the Invoke result in HandleFlasherNode is cast back to
        /// bool.
        /// </summary>
        public delegate bool queryMessageBoxDelegate(Version fileVer);
        public delegate void statusMessageDelegate(string versionString);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdatePage));
            this.timeLab = new System.Windows.Forms.Label();
            this.cancelBtn = new System.Windows.Forms.Button();
            this.progBar = new System.Windows.Forms.ProgressBar();
            this.statusLab = new System.Windows.Forms.Label();
            this.instructionLabel = new System.Windows.Forms.Label();
            this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.timeBox = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // timeLab
            // 
            resources.ApplyResources(this.timeLab, "timeLab");
            this.timeLab.Name = "timeLab";
            // 
            // cancelBtn
            // 
            resources.ApplyResources(this.cancelBtn, "cancelBtn");
            this.cancelBtn.Name = "cancelBtn";
            this.cancelBtn.UseVisualStyleBackColor = true;
            this.cancelBtn.Click += new System.EventHandler(this.cancelBtn_Click);
            // 
            // progBar
            // 
            resources.ApplyResources(this.progBar, "progBar");
            this.progBar.Name = "progBar";
            // 
            // statusLab
            // 
            resources.ApplyResources(this.statusLab, "statusLab");
            this.statusLab.Name = "statusLab";
            // 
            // instructionLabel
            // 
            resources.ApplyResources(this.instructionLabel, "instructionLabel");
            this.instructionLabel.Name = "instructionLabel";
            // 
            // timeBox
            // 
            resources.ApplyResources(this.timeBox, "timeBox");
            this.timeBox.Name = "timeBox";
            // 
            // UpdatePage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.timeBox);
            this.Controls.Add(this.timeLab);
            this.Controls.Add(this.cancelBtn);
            this.Controls.Add(this.progBar);
            this.Controls.Add(this.statusLab);
            this.Controls.Add(this.instructionLabel);
            this.Name = "UpdatePage";
            this.ResumeLayout(false);

		}
		#endregion

        /// <summary>
        /// The button starts labelled as retry, so the first click starts a check; Back and Next
        /// stay enabled until a check is running.
        /// </summary>
        public UpdatePage()
        {
            InitializeComponent();

            serverLib = new ServerLib();

            Title                               = resources.GetString("title");
            cancelBtn.Text                      = UpdatePageStrings.retryBtnText;
            timeLab.Text                        = FlasherStrings.timeLeft + ":";
                                                                
            BackEnabled                         = true;
            NextEnabled                         = true;
            
            downloading                         = false;
            success                             = false;
            backgroundWorker.WorkerSupportsCancellation = true;

            // Inicializamos los delegates de Threads
            m_DownloadListenerDelegate          = new DownloadListenerDelegate(ShowDownloadProgress);
            m_statusMessage                     = new statusMessageDelegate(StatusMessage);
            m_dataFileParsedDelegate            = new dataFileParsedDelegate(DatafileParsed);
            m_DownloadFileCompletedDelegate     = new DownloadFileCompletedDelegate(DownloadFileCompleted);
            m_StartDownload                     = new StartDownloadDelegate(StartDownload);
            m_enableButtonsDownloadingEndedDelegate = new enableButtonsDownloadingEndedDelegate(enableButtonsDownloadingEnded);
            m_queryMessageBoxDelegate           = new queryMessageBoxDelegate(queryMessageBoxShowOnTop);

        }

        /// <summary>
        /// One button serves as Retry and Cancel. With no transfer it starts a new check. During a
        /// transfer it asks ServerLib to stop, and DownloadFileCompleted reports a
        /// CON_ERR_CONNECTION_CANCELED result as cancelled.
        /// </summary>
        protected void OnCancelBtnClicked()
        {
            // No hay descarga en progreso
            if(!downloading)
            {
                HandleDataFile();
            }
            else
            {
                // Hay una descarga en progreso. Pedimos que termine
                serverLib.SetCancelConnection();
            }
        }

        /// <summary>
        /// Arriving from Welcome, while idle or after success, moves straight on as if Next were
        /// pressed. Arriving from any other page leaves this page shown.
        /// </summary>
        protected override void OnPageActivated()
        {
            log.Info("SUCCESS: " + success + " " + downloading);
            if(success || !downloading)
            {
                if(Wizard.LastPage == WizardPageName.Welcome)
                {
                    // Si es exitoso o no hay descarga en este momento simulamos click en el boton próximo
                    //
                    NextClicked();
                }
            }
        }

        protected override void OnBackClicked()
        {
            // Go back to Welcome page
            Wizard.ActivatePage(WizardPageName.Welcome);
        }

        protected override void OnNextClicked()
        {
            // Go to ConnectDevice page
            Wizard.ActivatePage(WizardPageName.ConnectDevice);
        }

        /// <summary>
        /// Completion handler in BackgroundWorker form. A thrown error, an Exception returned as
        /// Result, and cancellation are each reported in turn, so the last status written wins, and
        /// all of them end in DatafileError. Otherwise Result is treated as an XML string, and only
        /// a successful parse reaches DatafileParsed.
        /// </summary>
        private void DataFileDownloaded(object sender, RunWorkerCompletedEventArgs e)
        {
            if ((e.Error != null) || (e.Result is Exception) || e.Cancelled)
            {
                if (e.Error != null)
                {
                    log.Error("Unable to download WF update datafile");
                    StatusError(resources.GetString("transferError"), e.Error);
                }
                if (e.Result is Exception)
                {
                    StatusError(resources.GetString("transferError"), (Exception)e.Result);
                }
                if (e.Cancelled)
                {
                    StatusMessage(resources.GetString("operationCancelled"));
                }
                DatafileError();
                return;
            }
            XmlDocument doc = new XmlDocument();

            try
            {
                doc.LoadXml((string)e.Result);
    
            }
            catch (XmlException ex)
            {
                StatusError(resources.GetString("unableToParseDatafile"), ex);
                DatafileError();
                return;
            }
            DatafileParsed();
        }

        /// <summary>
        /// Logs the proxy state for diagnosis and puts the page back to idle with a Retry button.
        /// It also sets success, so a later arrival from Welcome skips this page.
        /// </summary>
        protected void DatafileError()
        {
            log.Error(Wizard.Config.GetProxyStateString());
            downloading = false;
            BackEnabled = true;
            cancelBtn.Enabled = true;
            cancelBtn.Text = resources.GetString("retryBtnText");
            success = true;
            NextEnabled = true;

        }

        /// <summary>
        /// Reached through m_dataFileParsedDelegate when the installed version is current; resets
        /// to idle the same way and reports that the program is up to date.
        /// </summary>
        protected void DatafileParsed()
        {
            downloading = false;
            BackEnabled = true;
            cancelBtn.Enabled = true;
            cancelBtn.Text = resources.GetString("retryBtnText");

            log.Info("DatafileParsed()");
            NextEnabled = true;
            StatusMessage(resources.GetString("upToDate"));
            success = true;
        }

        /// <summary>
        /// Leaves the button text unchanged, so it keeps its Retry label after a failed or declined
        /// check.
        /// </summary>
        private void enableButtonsDownloadingEnded()
        {
            downloading = false;
            BackEnabled = true;
            cancelBtn.Enabled = true;
            NextEnabled = true;
        }

        /// <summary>
        /// Runs on the UI thread. The remaining time comes from the average rate so far: e.g.
        /// 200000 of 1000000 bytes after 4000 ms gives 50 bytes/ms, a 20000 ms total and 16000 ms,
        /// or 16 s, left.
        /// </summary>
        private void ShowDownloadProgress(uint dwStatus, uint downloaded, uint overAll)
        {
            // Nos aseguramos si no hay ningún byte para mostrar
            if (downloaded == 0)
            {
                timeBox.Text = "-";
                return;
            }
            
            // Cantidad de tiempo transcurrido desde el comienzo de la descarga
            ulong currentTime = (ulong)System.Environment.TickCount; 
            // Milliseconds since StartDownload or downloadWfThread recorded the start tick.
            ulong dlElapsedTime = currentTime - (ulong)dlStartTime;        
            
            // Si no pasó tiempo salimos porque no podemos calcular tiempo faltante
            if (dlElapsedTime == 0)
                return;
            
            // bytesPerMilliSec es la variable promedio que representa cantidad de bytes descargados por cada milisegundo
            float bytesPerMilliSec = (float)downloaded / dlElapsedTime;
            
            float timeLeft;
            if (bytesPerMilliSec == 0)
            {
                timeLeft = 0;
            }
            else
            {
                // Total expected duration minus elapsed time, converted from milliseconds to
                // seconds.
                timeLeft = ((float)overAll / bytesPerMilliSec - (float)dlElapsedTime) / 1000;
            }

            // Solo muestra el valor de la nueva variable timeLeft cada 2 segundos o bien si ya terminó la descarga.
            // Así se genera tiempo suficiente para obtener un promedio correcto entre los valores del dlPreviousTimeLeft y el timeLeft
            if ((overAll == downloaded) ||
                (dlPreviousTime == 0) ||
                (dlElapsedTime == 0) ||
                (dlPreviousTime > currentTime) ||                        // Verifico que no haya un overflow en la variable currentTime 
                (currentTime >= dlPreviousTime + (2 * 1000)) ||
                (dlPreviousTimeLeft >= ((ulong)timeLeft + 2)))           // Verifico también que el promedio entre el valor anterior y el actual sea menor al anterior valor
            {
                // This block runs on the last chunk, on the first estimate of a download, when the
                // tick count went backwards, two seconds after the last update, or when the
                // estimate fell by at least 2 s (shown 30 s: a new 27 s shows at once, 29 s
                // waits). While bytes remain, an estimate under one second is shown as 1 rather
                // than "-".
                if ((overAll != downloaded) && ((long)timeLeft == 0))
                {
                    timeLeft = 1;
                }   
                
                // At completion the estimate is 0, so "-" replaces the time.
                timeBox.Text = ((long)timeLeft > 0) ? Flasher.GetTimeStr((long)timeLeft) : "-";
                
                dlPreviousTime = currentTime;
                dlPreviousTimeLeft = (ulong)timeLeft;
            }
            
            // Both values are in KiB so uint byte counts fit the int properties, e.g. 1500000
            // bytes gives 1464. Maximum is set first so Value stays in range while downloaded does
            // not exceed overAll.
            progBar.Maximum = (int)(overAll / 1024);
            progBar.Value = (int)(downloaded / 1024);
        }
        
        /// <summary>
        /// ServerLib calls this on the download thread. Only CB_DOWNLOAD_WF_FILE status reaches the
        /// UI, and Control.Invoke blocks this thread until ShowDownloadProgress has run. It returns
        /// 0 for every status.
        /// </summary>
        private int DownloadListener(uint dwStatus, uint downloaded, uint overAll)
        {
            if (dwStatus == (uint)ServerLib.ECallBackDownloadStatus.CB_DOWNLOAD_WF_FILE)
            {
                this.progBar.Invoke(m_DownloadListenerDelegate, new object[] { dwStatus, downloaded, overAll });
            }

            return 0;
        }
                             
        /// <summary>
        // Thread para descarga de informacion de WizardFlasher.
        // Primero se descarga el archivo XML
        // Luego, si la versión del XML es mayor que la versión actual, se descarga el resto de la información
        /// </summary>
        private void downloadWfThread()
        {    
            int retValue;

            // Capacity for the version text that downloadWFInformation writes into it.
            System.Text.StringBuilder versionString = new System.Text.StringBuilder(1024);

            // Resets the throttle and start time so the first progress call of this check is
            // shown.
            dlPreviousTime = 0;
            dlStartTime = System.Environment.TickCount;

            // Blocks this thread until the version information has been fetched.
            retValue = serverLib.downloadWFInformation(Flasher.UserAgent,
                                                            new DownloadListener(DownloadListener),
                                                            versionString);
                                                            
            // La primera descarga solo descarga datos del XML y muestra las actualizaciones y versiones correspondientes
            if (retValue == (int)ServerLib.EConnectionErrors.CON_ERR_OK)
            {
                // False means the installed version is at least as new, so the UI thread reports
                // up to date. True means HandleFlasherNode has already set the final state itself.
                if (!HandleFlasherNode(versionString.ToString()))
                {
                    this.Invoke(m_dataFileParsedDelegate);
                }
            }
            else
            {
                // Any result other than CON_ERR_OK is shown as no connection and returns the page
                // to idle.
                this.Invoke(m_statusMessage, resources.GetString("noConnection"));
                this.Invoke(m_enableButtonsDownloadingEndedDelegate);
                downloading = false;
                return;
            }          
        }

        #region Public methods

        /// <summary>
        /// Called on the UI thread. Navigation and the button are disabled before the thread
        /// starts, so a second check can't begin. StartDownload or one of the end handlers enables
        /// the button again. As a background thread, it does not keep the process alive after
        /// Application.Exit.
        /// </summary>
        public void HandleDataFile()
        {
            // Pedimos a Windows que cree el thread en el que se ejecutara el método downloadWFThread
                       
            downloading = true;
            BackEnabled = false;
            NextEnabled = false;
        
            cancelBtn.Enabled = false;
            Thread downloadThread = new Thread(new ThreadStart(downloadWfThread));
            downloadThread.IsBackground = true;
            downloadThread.Start();
                        
        }

        /// <summary>
        /// Runs on the UI thread through m_queryMessageBoxDelegate; only a Yes answer returns true.
        /// </summary>
        private bool queryMessageBoxShowOnTop(Version fileVer)
        {
            if (System.Windows.Forms.MessageBox.Show(string.Format(UpdatePageStrings.newVerMsg,
                                fileVer),
                                System.Windows.Forms.Application.ProductName,
                                MessageBoxButtons.YesNo,
                                MessageBoxIcon.Question) == DialogResult.No)
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Runs on the download thread, so every UI step goes through Invoke. It returns false only
        /// when the remote version is not newer. A version that can't be parsed, a declined offer
        /// and a finished download all return true.
        /// </summary>
        protected bool HandleFlasherNode(string versionString)
        {
            // Comparamos las versiones. Si es la misma actual salimos sin hacer nada

            Version installedVer = new Version(System.Windows.Forms.Application.ProductVersion);
            log.Debug("Found flasher update version " + versionString);
            Version fileVer;

            // A version that can't be read ends the check like a failed connection, with Retry.
            if (!Version.TryParse(versionString, out fileVer))
            {
                this.Invoke(m_statusMessage, resources.GetString("unableToParseDatafile"));
                this.Invoke(m_enableButtonsDownloadingEndedDelegate);
                return true;
            }

            if (fileVer <= installedVer)
            {
                return false;
            }

            // Si la version archivo-remoto es mas reciente que la actual consultamos si el usuario desea actualizarla

            if(!(bool)this.Invoke(m_queryMessageBoxDelegate, new object[]{fileVer}))
            {
                // The user declined: the page counts as done, is reset to idle, and moves to the
                // next page if it is the active one.
                log.Debug("Update cancelled");
                success = true;
                this.Invoke(m_enableButtonsDownloadingEndedDelegate);

                // Asks the Wizard, on its own thread, whether the Update page is currently active.
                if((bool)Wizard.Invoke(Wizard.m_IsActivePageDelegate, new object[] {WizardPageName.Update}))
                {                

                    this.Invoke(m_NextClicked);
                }

                return true;
            }

            // Vamos a la página de actualización

            Wizard.Invoke(Wizard.m_activatePageDelegate, new object[] {WizardPageName.Update});
            
            // Descarga del nuevo flasher.exe
                    
            this.Invoke(m_statusMessage, resources.GetString("downloadingUpdate") + " " + versionString);
                            
            // Fixed file name under the user's local application data folder; the completion
            // handlers start this path.
            downloadedFile = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\flasher.exe";

            // On the UI thread, switches the button to Cancel and sets downloading, so the user
            // can abort the blocking call below.
            this.Invoke(m_StartDownload);

            // Resets the throttle so the first progress call of the file download updates the
            // label.
            dlPreviousTime     = 0;
            dlPreviousTimeLeft = 0;

            // Esta función sale hasta que se complete la descarga
            int downloadResult = serverLib.downloadWFfile(Flasher.UserAgent,
                                                new DownloadListener(DownloadListener),
                                                downloadedFile);
            
            // Hands the ServerLib result code to the UI thread, which reports it and starts the
            // update.
            this.Invoke(m_DownloadFileCompletedDelegate, new object[] { downloadResult });

            return true;
        }

        /// <summary>
        /// Restarts the clock so the rate excludes time spent fetching the version information.
        /// </summary>
        protected void StartDownload()
        {
            dlStartTime = System.Environment.TickCount;
            cancelBtn.Text = resources.GetString("cancelBtnText");
            cancelBtn.Enabled = true;
            downloading = true;
        }
        #endregion

        #region Status line Interface
        /// <summary>
        /// Each status goes to the log and to the status label; callers must be on the UI thread.
        /// </summary>
        protected void StatusMessage(string message)
        {
            log.Info(message);
            statusLab.Text = message;
        }

        protected void StatusError(string message)
        {
            log.Error(message);
            statusLab.Text = message;
        }

        protected void StatusError(string message, Exception e)
        {
            log.Error(message, e);
            statusLab.Text = message;
        }
        #endregion
        
        /// <summary>
        /// Completion handler shaped for WebClient.DownloadFileCompleted. The idle state is
        /// restored first, so an error or cancel leaves a Retry button. Otherwise it warns, starts
        /// the downloaded file and exits.
        /// </summary>
        private void DownloadFileCompletedCallback(object sender,
                                                        AsyncCompletedEventArgs e)
        {
            cancelBtn.Enabled = true;
            BackEnabled = true;
            downloading = false;
            cancelBtn.Text = resources.GetString("retryBtnText");
            NextEnabled = true;

            if (e.Error != null)
            {
                StatusError(resources.GetString("transferError"), e.Error);
                return;
            }
            if (e.Cancelled)
            {
                StatusMessage(resources.GetString("operationCancelled"));
                return;
            }

            StatusMessage(resources.GetString("updateDownloaded"));
            
            MessageBox.Show(resources.GetString("needsShutdown"),
                            resources.GetString("shutdownMessage"), 
                            MessageBoxButtons.OK, 
                            MessageBoxIcon.Warning);
            try
            {
                 System.Diagnostics.Process.Start(downloadedFile);
            }
            catch (Win32Exception ex)
            {
                StatusError(resources.GetString("unableToExecuteUpdate"), ex);
                return;
            }

            // Application.Exit only asks the message loops to close and then returns, so the
            // assignment below still runs.
            Application.Exit();

            success = true;
        }

        /// <summary>
        /// Handles the ServerLib result code for the file download. The cancel code is checked
        /// first, and any other code except CON_ERR_OK counts as a transfer error. If the new file
        /// can't be started, the application keeps running with an error status.
        /// </summary>
        private void DownloadFileCompleted(int downloadReturnValue)
        {
            cancelBtn.Enabled = true;
            BackEnabled = true;
            downloading = false;
            cancelBtn.Text = resources.GetString("retryBtnText");
            NextEnabled = true;

            log.Info("DownloadFileCompleted() " + downloadReturnValue);

            if (downloadReturnValue == (int)ServerLib.EConnectionErrors.CON_ERR_CONNECTION_CANCELED)
            {
                StatusMessage(resources.GetString("operationCancelled"));
                return;
            }

            if (downloadReturnValue != (int)ServerLib.EConnectionErrors.CON_ERR_OK)
            {
                StatusError(resources.GetString("transferError"));
                return;
            }

            StatusMessage(resources.GetString("updateDownloaded"));

            MessageBox.Show(resources.GetString("needsShutdown"),
                resources.GetString("shutdownMessage"),
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
            try
            {
                System.Diagnostics.Process.Start(downloadedFile);
            }
            catch (Win32Exception e)
            {
                StatusError(resources.GetString("unableToExecuteUpdate"), e);

                return;
            }

            // Application.Exit returns after requesting shutdown, so success is still set.
            Application.Exit();

            success = true;

        }

        /// <summary>
        /// Uses integer arithmetic: 300000 of 1200000 bytes after 3000 ms gives 100 bytes/ms and
        /// (12000 - 3000) / 1000 = 9 s. A rate under one byte per millisecond truncates to 0 and
        /// shows "-".
        /// </summary>
        private void DownloadProgressCallback(object sender,
                                                DownloadProgressChangedEventArgs e)
        {
            int dlElapsedTime = System.Environment.TickCount - dlStartTime;
            int bytesPerMilliSec = dlElapsedTime > 0 ? (int)(e.BytesReceived / dlElapsedTime) : 0;

            timeBox.Text = (bytesPerMilliSec > 0) ? Flasher.GetTimeStr((e.TotalBytesToReceive / bytesPerMilliSec - dlElapsedTime) / 1000) : "-";

            progBar.Maximum = (int)(e.TotalBytesToReceive / 1024);
            progBar.Value = (int)(e.BytesReceived / 1024);
        }

        /// <summary>
        /// The designer wires this handler; the retry-or-cancel choice is made in
        /// OnCancelBtnClicked.
        /// </summary>
        private void cancelBtn_Click(object sender, EventArgs e)
        {
            OnCancelBtnClicked();
        }
    }
}
