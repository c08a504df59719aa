/*
 * Runs a wizard-style window that shows one page at a time from a dictionary of page controls
 * keyed by WizardPageName, with shared Back, Next and Cancel buttons that forward clicks to
 * whichever page is active. The constructor first loads the configuration and the flasher library.
 * It then builds the form's controls, creates every page, adds them hidden to the panel and shows
 * Splash. Pages move the wizard by calling ActivatePage, which records the page being left so Back
 * can return to it. Opening a package runs asynchronously through the library; OpenPackageDone
 * either moves to the summary page or hands a typed error to the failure page. Main creates the
 * single instance and disposes it when the application exits.
 */
namespace FlasherGui {
    using FlasherGui.Config;
    using FlasherGui.FlasherLibrary;
    using FlasherGui.Pages;
    using FlasherGui.ServerLibrary;
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.Net;
    using System.Net.Security;
    using System.Resources;
    using System.Threading;
    using System.Windows.Forms;

    public class Flasher : Form {
        private Label titleLabel;
        private Panel wizardPanel;
        private Panel footer;
        private GroupBox headerEdge;
        private Button backButton;
        private Button nextButton;
        private Button cancelButton;
        private System.Windows.Forms.Panel header;
        private static ILog log = LogManager.GetLogger(typeof(Flasher));
        /// <summary>
        /// String table used for the Next/Finish button texts and the exit confirmation; lookups
        /// follow the thread's current UI culture, so ResetLanguage changes them.
        /// </summary>
        private static ResourceManager resources = new ResourceManager("FlasherGui.FlasherStrings", typeof(Flasher).Assembly);
        private static readonly string LOGINURL = "https://aec.online.vendor.example/nitsu/";
        /// <summary>
        /// Delegates bound in the constructor to ActivatePage(WizardPageName) and IsActivePage,
        /// using the delegate types declared at the end of the class.
        /// </summary>
        public activatePageDelegate m_activatePageDelegate;
        public isActivePageDelegate m_IsActivePageDelegate;
        private static readonly string USERAGENT;
        /// <summary>
        /// Null until the first ActivatePage call; lastPage holds the page shown before it, or None
        /// when nothing was shown before.
        /// </summary>
        private WizardPage activePage;
        private ConfigHandler config = new ConfigHandler();
        public  DataFileUtilities dataFileUtils;
        private static Flasher flasher;
        /// <summary>
        /// Null until a package opens successfully or the setter is used; TypicalFilePath checks
        /// for that, GetFIASCODatafileURL() does not.
        /// </summary>
        private FIASCOInfo fiascoInfo;
        private IFlasherLib flasherLib;
        private WizardPageName lastPage;
        /// <summary>
        /// One page per name; AddPage's dictionary Add throws on a duplicate name.
        /// </summary>
        private Dictionary<WizardPageName, WizardPage> wizardPages = new Dictionary<WizardPageName, WizardPage>();

        static Flasher() {
            // new Version throws if ProductVersion is not a dotted numeric string, which would
            // fail type initialization.
            Version version = new Version(Application.ProductVersion);
            USERAGENT = "WinFlasher/" + version.Major + "." + version.Minor;
        }

        public static string LoginURL {
            get {
                return LOGINURL;
            }
        }

        public static string UserAgent {
            get {
                return USERAGENT;
            }
        }

        /// <summary>
        /// Splits a count of seconds into minutes and seconds, e.g. 125 gives "2 " + min + " 5 " +
        /// sec, 120 gives the minutes text with a trailing space and no seconds part, and 0 or
        /// negative gives "0".
        /// </summary>
        public static string GetTimeStr(long time) {
            if (time <= 0L) {
                return "0";
            }
            long seconds = time % 60L;
            long minutes = (time - seconds) / 60L;
            string minutesText;
            if (minutes <= 0L) {
                minutesText = "";
            } else {
                minutesText = minutes + " " + FlasherStrings.min + " ";
            }
            return minutesText + (seconds > 0L ? seconds + " " + FlasherStrings.sec : "");
        }

        public Flasher () {
            //需要先加载配置，然后才能加载FlasherLib
            this.dataFileUtils = new DataFileUtilities(this);
            this.Config.LoadConfig();
            this.m_activatePageDelegate = new activatePageDelegate(this.ActivatePage);
            this.m_IsActivePageDelegate = new isActivePageDelegate(this.IsActivePage);
            // A null library from the configuration falls back to the built-in FlasherLib.
            this.flasherLib = this.Config.LoadFlasherLib() ;
            if (this.flasherLib == null)
            {
                this.flasherLib = new FlasherLib();
            }
            // The buttons and wizardPanel must exist before LoadPages and InitializeWizard add
            // pages to the panel, and before ActivatePage sets button texts.
            this.InitializeComponent();
            this.LoadPages();
            this.InitializeWizard();
            // Adds the certificate check to any callback already set instead of replacing it,
            // making the callback a multicast delegate.
            ServicePointManager.ServerCertificateValidationCallback = (RemoteCertificateValidationCallback) Delegate.Combine(ServicePointManager.ServerCertificateValidationCallback, new RemoteCertificateValidationCallback(WFCertificatePolicy.ValidateServerCertificate));
            // Requests send their body at once instead of waiting for a 100-Continue reply.
            ServicePointManager.Expect100Continue = false;
            // The cast relies on LoadPages registering an UpdatePage under WizardPageName.Update.
            UpdatePage page = (UpdatePage) this.wizardPages[WizardPageName.Update];
            // The check's thread answers through the page's Invoke, which needs the page's handle:
            // it is made once the window is shown (under Mono one made earlier is never painted).
            this.Shown += delegate {
                IntPtr pageHandle = page.Handle;
                // Skipped entirely when the configuration disables automatic updates; the handle
                // above is still created.
                if (!this.Config.DisableAutoUpdate) page.HandleDataFile();
            };
            this.ActivatePage(WizardPageName.Splash);

        }

        /// <summary>
        /// Main calls this on application exit: the form is disposed first, then the flasher
        /// library.
        /// </summary>
        public void Dispose()
        {
            base.Dispose();
            if (this.flasherLib != null)
            {
                this.flasherLib.Dispose();
            }
        }

        /// <summary>
        /// The dictionary Add runs before the page is tagged, so a duplicate name throws and leaves
        /// the page without PageName or Wizard; the Wizard back-reference is what lets a page reach
        /// the buttons and navigation.
        /// </summary>
        private void AddPage(WizardPageName pageName, WizardPage page) {
            if (page == null) {
                throw new ArgumentNullException("page");
            }
            this.wizardPages.Add(pageName, page);
            page.PageName = pageName;
            page.Wizard = this;
        }

        /// <summary>
        /// Uses the session key of the current fiascoInfo, so a package info must have been set
        /// first.
        /// </summary>
        public string GetFIASCODatafileURL() {
            return GetFIASCODatafileURL(this.fiascoInfo.SessionKey);
        }
        public string GetFIASCODatafileURL(string sessionKey)
        {
            // Appends the key and "/updates.xml" to the login URL, e.g. key "abc" gives the login
            // URL followed by "abc/updates.xml".
            return LOGINURL + sessionKey + "/updates.xml";
        }

        private void InitializeWizard() {
            base.SuspendLayout();
            
            // Every page starts hidden and fills the panel; only ActivatePage makes one visible.
            foreach (WizardPage page in this.wizardPages.Values)
            {
                page.Visible = false;
                page.Dock = DockStyle.Fill;
                this.wizardPanel.Controls.Add(page);
            }
            base.ResumeLayout(false);
        }

        private void LoadPages() {
            // Clearing first lets ResetLanguage call this again to build a fresh set of pages
            // under the new culture.
            this.wizardPages.Clear();
            this.AddPage(WizardPageName.Splash, new SplashPage());
            this.AddPage(WizardPageName.Welcome, new WelcomePage(this));
            this.AddPage(WizardPageName.Update, new UpdatePage());
            this.AddPage(WizardPageName.ConnectDevice, new ConnectDevicePage());
            this.AddPage(WizardPageName.UnsupportedDevice, new UnsupportedDevicePage());
            this.AddPage(WizardPageName.TooManyFailures, new TooManyFailuresPage());
            this.AddPage(WizardPageName.SelectFile, new ManualPage());
            this.AddPage(WizardPageName.TypicalSummary, new TypicalSummaryPage());
            this.AddPage(WizardPageName.EULA, new EULAPage(this));
            this.AddPage(WizardPageName.Progress, new ProgressPage());
            this.AddPage(WizardPageName.Success, new SuccessPage());
            this.AddPage(WizardPageName.Failure, new FailurePage());
        }

        public void ActivatePage(WizardPageName pageName) {
            // None is only logged and nothing changes; a name missing from the dictionary throws
            // KeyNotFoundException.
            if (pageName == WizardPageName.None) {
                log.Error("Invalid page: " + pageName);
            } else {
                this.ActivatePage(this.wizardPages[pageName]);
            }
        }

        public void ActivateLastPage() {
            // Nothing is shown before the first page, so lastPage can be None, which ActivatePage
            // only logs.
            this.ActivatePage(this.lastPage);
        }

        private void ActivatePage(WizardPage wizardPage) {
            if (wizardPage == null) {
                throw new ArgumentNullException("wizardPage");
            }

            log.Debug("Display wizard page '" + wizardPage.PageName + "'");
            
            if (wizardPage != null) {
                // The button text is set even when the page is already active, and only here, so
                // changing Finish later does not relabel the button until the page is activated
                // again.
                if (wizardPage.Finish) {
                    this.nextButton.Text = resources.GetString("finish");
                } else {
                    this.nextButton.Text = resources.GetString("next");
                }
            }
            // Switching records the page being left, so Back alternates: after going from X to Y,
            // Back on Y returns to X and then records Y as the last page.
            if (this.activePage != wizardPage) {
                if (this.activePage != null) {
                    this.lastPage = this.activePage.PageName;
                    this.activePage.Visible = false;
                } else {
                    this.lastPage = WizardPageName.None;
                }
                this.activePage = wizardPage;
                this.header.Visible = this.activePage.Header;
                this.titleLabel.Text = this.activePage.Title;
                // Making the page visible fires its OnVisibleChanged, which copies its button
                // states and background to the form and calls OnPageActivated.
                this.activePage.Visible = true;
                this.activePage.Focus();
            } else if (this.activePage != null) {
                // Activating the page already shown reruns its OnPageActivated hook without hiding
                // it.
                this.activePage.Reactivate();
            }
        }

        public void ResetLanguage(string langID) {
            // CultureInfo throws for an unknown langID, before anything is rebuilt.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(langID);
            ComponentResourceManager componentResources = new ComponentResourceManager(typeof(Flasher));
            componentResources.ApplyResources(this.backButton, "backButton");
            componentResources.ApplyResources(this.cancelButton, "cancelButton");
            // The names are saved first because LoadPages replaces every page object.
            WizardPageName pageName = this.activePage.PageName;
            WizardPageName lastPage = this.lastPage;
            this.LoadPages();
            // The old page controls are disposed, which removes them from the panel, before the
            // new ones are added; otherwise both sets would stay in the panel.
            while (this.wizardPanel.Controls.Count > 0) {
                this.wizardPanel.Controls[0].Dispose();
            }
            this.InitializeWizard();
            // activePage still refers to the old page object, so this call counts as a switch and
            // overwrites lastPage with the current page's own name.
            this.ActivatePage(pageName);
            // Back still leads where it did before the rebuild.
            this.lastPage = lastPage;
        }

        private void backButton_Click(object sender, EventArgs e) {
            if (this.activePage != null) {
                this.activePage.BackClicked();
            }
        }

        private void nextButton_Click(object sender, EventArgs e) {
            if (this.activePage != null) {
                if (this.activePage.Finish) {
                    // A Finish page closes without the exit prompt, because Flasher_Closing only
                    // asks on non-finish pages.
                    base.Close();
                } else {
                    this.activePage.NextClicked();
                }
            }
        }

        private void cancelButton_Click(object sender, EventArgs e) {
            // Closing goes through Flasher_Closing, which can cancel it.
            base.Close();
        }

        /// <summary>
        /// 程序在正常连刷时，是不让关闭窗口， 如果强行关闭窗口，提示，是否继续 退出
        /// yes 则停止下载， 退出。 no 继续下载
        /// </summary>
        private void Flasher_Closing (object sender, CancelEventArgs e) {

            if (this.activePage != null && !this.activePage.Finish) {
                // The second button (No) is the default, so pressing Enter keeps the window open.
                if (MessageBox.Show (resources.GetString ("reallyExit"), resources.GetString ("confirmCancel"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes) {
                    e.Cancel = true;
                } else {
                    // Reached only when the user answers Yes; the download is cancelled and the
                    // close goes ahead.
                    new ServerLib().cancelPossibleFiascoFileDownloading(UserAgent);
                }
            }
        }
        [STAThread]
        public static void Main (string[] args) {
            // Visual styles must be enabled before the constructor creates any controls.
            Application.EnableVisualStyles ();

            // Kept in a static field so the exit handler can dispose the same instance.
            flasher = new Flasher();

            Application.ApplicationExit += new EventHandler(delegate
            {
                flasher.Dispose();                
            });

            Application.Run(flasher);
        }

        public bool IsActivePage(WizardPageName page) {
            if (this.activePage == null) {
                // Before any page is shown, only None counts as active.
                return page == WizardPageName.None;
            }
            return this.activePage.PageName == page;
        }

        /// <summary>
        /// Completion handler for the library's asynchronous package open.
        /// </summary>
        private void OpenPackageDone(object sender, RunWorkerCompletedEventArgs args) {
            FIASCOOpenResult result = (FIASCOOpenResult) args.Result;
            if (result == FIASCOOpenResult.OK) {
                // On success the package version and file from the library become the current
                // package info before the summary page is shown.
                this.fiascoInfo = new FIASCOInfo(this.FlasherLib.PackageVersion, this.FlasherLib.PackageFile);
                this.ActivatePage(WizardPageName.TypicalSummary);
            } else {
                // The library's last error selects the exception type; three known codes carry the
                // device name, and any other code is wrapped as is.
                switch (this.flasherLib.LastError) {
                    case FlasherLibErrorCode.InvalidPackage:
                        this.ShowFlasherLibError(new FlasherLibException_InvalidPackage(this.flasherLib.DeviceName));
                        break;

                    case FlasherLibErrorCode.UnsupportedVariant:
                        this.ShowFlasherLibError(new FlasherLibException_UnsupportedVariant(this.flasherLib.DeviceName));
                        break;

                    case FlasherLibErrorCode.UnsupportedPackage:
                        this.ShowFlasherLibError(new FlasherLibException_UnsupportedPackage(this.flasherLib.DeviceName));
                        break;

                    default:
                        this.ShowFlasherLibError(new FlasherLibException(this.flasherLib.LastError));
                        break;
                }
            }
        }

        public void OpenPackage(string filename) {
            // A false return means the open could not start, so the error is shown immediately;
            // otherwise the result arrives later in OpenPackageDone.
            if (!this.FlasherLib.OpenPackage(filename, null, new RunWorkerCompletedEventHandler(this.OpenPackageDone))) {
                this.ShowFlasherLibError(new FlasherLibException_FileError());
            }
        }

        public void ShowFlasherLibError(FlasherLibException exception) {
            // Passes the exception to the failure page's ShowError; this method does not change
            // the active page itself.
            FailurePage page = this.wizardPages[WizardPageName.Failure] as FailurePage;
            page.ShowError( exception);
        }

        public void OpenLink(string URL, LinkLabel link) {
            try {
                // The link is marked visited only if starting the process succeeded; a
                // Win32Exception is logged, and other exceptions propagate.
                Process.Start(URL);
                link.LinkVisited = true;
            } catch (Win32Exception exception) {
                log.Error("Unable to execute link", exception);
            }
        }

        public ConfigHandler Config {
            get {
                return this.config;
            }
        }

        public DataFileUtilities DataFileUtils {
            get {
                return this.dataFileUtils;
            }
        }

        public string DeviceName {
            get {
                return this.flasherLib.DeviceName;
            }
        }

        public FIASCOInfo FiascoInfo {
            get {
                return this.fiascoInfo;
            }
            set {

                this.fiascoInfo = value;
                
            }
        }

        public string TypicalFilePath {
            get {
                if (this.fiascoInfo == null) {
                    return null;
                }
                return this.fiascoInfo.LocalFile;
            }
        }

        /// <summary>
        /// Sets the form's button directly; pages write through their own BackEnabled, which
        /// forwards only while they are active.
        /// </summary>
        public bool BackEnabled {
            get {
                return this.backButton.Enabled;
            }
            set {
                this.backButton.Enabled = value;
                
            }
        }

        public IFlasherLib FlasherLib {
            get {
                return this.flasherLib;
            }
        }

        public bool NextEnabled {
            get {
                return this.nextButton.Enabled;
            }
            set {
                this.nextButton.Enabled = value;
            }
        }

        public bool CancelEnabled {
            get {
                return this.cancelButton.Enabled;
            }
            set {
                this.cancelButton.Enabled = value;
            }
        }

        public WizardPageName LastPage {
            get {
                return this.lastPage;
            }
        }

        public IWebProxy Proxy {
            get {
                return this.config.Proxy;
            }
        }

        private void InitializeComponent() {
            ComponentResourceManager componentResources = new ComponentResourceManager(typeof(Flasher));
            this.header = new Panel();
            this.titleLabel = new Label();
            this.headerEdge = new GroupBox();
            this.footer = new Panel();
            this.cancelButton = new Button();
            this.nextButton = new Button();
            this.backButton = new Button();
            this.wizardPanel = new Panel();
            this.header.SuspendLayout();
            this.footer.SuspendLayout();
            base.SuspendLayout();
            this.header.BackColor = Color.Transparent;
            this.header.Controls.Add(this.titleLabel);
            this.header.Controls.Add(this.headerEdge);
            componentResources.ApplyResources(this.header, "header");
            this.header.Name = "header";
            componentResources.ApplyResources(this.titleLabel, "titleLabel");
            this.titleLabel.ForeColor = Color.White;
            this.titleLabel.Name = "titleLabel";
            componentResources.ApplyResources(this.headerEdge, "headerEdge");
            this.headerEdge.Name = "headerEdge";
            this.headerEdge.TabStop = false;
            this.footer.Controls.Add(this.cancelButton);
            this.footer.Controls.Add(this.nextButton);
            this.footer.Controls.Add(this.backButton);
            componentResources.ApplyResources(this.footer, "footer");
            this.footer.Name = "footer";
            componentResources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
            componentResources.ApplyResources(this.nextButton, "nextButton");
            this.nextButton.Name = "nextButton";
            this.nextButton.Click += new EventHandler(this.nextButton_Click);
            componentResources.ApplyResources(this.backButton, "backButton");
            this.backButton.Name = "backButton";
            this.backButton.Click += new EventHandler(this.backButton_Click);
            this.wizardPanel.BackColor = Color.Transparent;
            componentResources.ApplyResources(this.wizardPanel, "wizardPanel");
            this.wizardPanel.Name = "wizardPanel";
            base.AcceptButton = this.nextButton;
            componentResources.ApplyResources(this, "$this");
            this.BackgroundImage = global::FlasherGui.Properties.Resources.background;
            base.Controls.Add(this.wizardPanel);
            base.Controls.Add(this.footer);
            base.Controls.Add(this.header);
            this.DoubleBuffered = true;
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "Flasher";
            base.ShowIcon = false;
            base.Closing += new CancelEventHandler(this.Flasher_Closing);
            this.header.ResumeLayout(false);
            this.footer.ResumeLayout(false);
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Signatures of m_activatePageDelegate and m_IsActivePageDelegate.
        /// </summary>
        public delegate void activatePageDelegate(WizardPageName pageName);
        public delegate bool isActivePageDelegate(WizardPageName pageName);
    }
}
