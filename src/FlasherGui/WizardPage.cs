/*
 * Provides the base control for every wizard page, holding per-page settings such as title, header
 * visibility, Finish flag and Back/Next/Cancel states. When a page becomes visible it applies its
 * background and button states to the owning Flasher and then calls the overridable
 * OnPageActivated hook. The wizard forwards button clicks to BackClicked and NextClicked, which
 * reach the hooks only once AddPage has set Wizard. The button-state setters store the value and
 * push it to the form only while the page is active, so a hidden page can prepare states that are
 * applied when it is shown.
 */
namespace FlasherGui {
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public class WizardPage : UserControl {
        private Flasher wizard;
        public WizardPage.nextClickedDelegate m_NextClicked;
        private bool backEnabled;
        private bool cancelEnabled;
        private bool header;
        private bool finish;
        private bool nextEnabled;
        private WizardPageName pageName;
        private string title;
        private string description;

        /// <summary>
        /// Shows the header and enables Cancel; Back, Next and Finish start false.
        /// </summary>
        public WizardPage() {
            this.title = string.Empty;
            this.description = string.Empty;
            this.InitializeComponent();
            this.header = true;
            this.cancelEnabled = true;
            this.m_NextClicked = new WizardPage.nextClickedDelegate(this.NextClicked);
        }

        /// <summary>
        /// Lets a page hide the header; m_NextClicked is not set by this constructor.
        /// </summary>
        public WizardPage(bool header) {
            this.title = string.Empty;
            this.description = string.Empty;
            this.InitializeComponent();
            this.header = header;
            this.cancelEnabled = true;
        }

        public void BackClicked() {
            if (this.Wizard != null) {
                this.OnBackClicked();
            }
        }

        /// <summary>
        /// Called when ActivatePage targets the page that is already shown; nothing runs while the
        /// page is hidden.
        /// </summary>
        public void Reactivate() {
            if ((this.Wizard != null) && base.Visible) {
                this.OnPageActivated();
            }
        }

        public void NextClicked() {
            if (this.Wizard != null) {
                this.OnNextClicked();
            }
        }

        protected override void OnVisibleChanged(EventArgs e) {
            // Button states are applied before OnPageActivated, so the hook can still change them.
            base.OnVisibleChanged(e);
            if (((this.Wizard != null) && base.Visible)) {
                this.Wizard.BackgroundImage = this.Background;
                this.Wizard.CancelEnabled = this.CancelEnabled;
                this.Wizard.NextEnabled = this.NextEnabled;
                this.Wizard.BackEnabled = this.BackEnabled;
                this.OnPageActivated();
            }
        }

        protected virtual void OnPageActivated() {
        }

        protected virtual void OnBackClicked() {
            // Returns to the page recorded by the wizard before this one.
            this.Wizard.ActivateLastPage();
        }

        /// <summary>
        /// Does nothing by default; a page must override this for Next to have an effect.
        /// </summary>
        protected virtual void OnNextClicked() {
        }

        public bool BackEnabled {
            get {
                return this.backEnabled;
            }
            set {
                this.backEnabled = value;
                // Only the active page may change the form's button; for other pages the value
                // waits until they become visible.
                if (((this.Wizard != null) && this.Wizard.IsActivePage(this.pageName))) {
                    this.Wizard.BackEnabled = value;
                }
            }
        }

        /// <summary>
        /// Pages may override this to swap the form's background while they are shown.
        /// </summary>
        protected virtual Image Background {
            get {
                return global::FlasherGui.Properties.Resources.background;
            }
        }

        public bool CancelEnabled {
            get {
                return this.cancelEnabled;
            }
            set {
                this.cancelEnabled = value;
                if (((this.Wizard != null) && this.Wizard.IsActivePage(this.pageName))) {
                    this.Wizard.CancelEnabled = value;
                }
            }
        }

        public Flasher Wizard {
            get {
                return  this.wizard;
                
            }
            set {
                 this.wizard = value;
                
            }
        }

        public bool Header {
            get {
                return this.header;
            }
        }

        /// <summary>
        /// Read by the wizard when the page is activated: it labels Next as finish, makes Next
        /// close the window and skips the exit prompt.
        /// </summary>
        public bool Finish {
            get {
                return this.finish;
            }
            set {
                this.finish = value;
            }
        }

        public bool NextEnabled {
            get {
                return this.nextEnabled;
            }
            set {
                this.nextEnabled = value;
                if (((this.Wizard != null) && this.Wizard.IsActivePage(this.pageName))) {
                    this.Wizard.NextEnabled = value;
                }
            }
        }

        public WizardPageName PageName {
            get {
                return this.pageName;
            }
            // Assigned by AddPage from the dictionary key.
            set {
                this.pageName = value;
            }
        }

        public string Title {
            get {
                return this.title;
            }
            set {
                 this.title = value;
                
            }
        }

        private void InitializeComponent() {
            this.SuspendLayout();
            this.BackColor = Color.Transparent;
            this.DoubleBuffered = true;
            this.Name = "WizardPage";
            this.Size = new Size(594, 252);
            this.ResumeLayout(false);
        }

        public delegate void nextClickedDelegate();
    }
}
