/*
 * Shows the device's current software version next to the package that will be flashed, and lets
 * the user swap in a local .bin package. OnPageActivated fills the "from" label, then calls
 * UpdatePackage to fill the "to" label and decide on the note, and only then enables Next.
 * changeBtn_Click turns the controls off and passes the chosen file to Wizard.OpenPackage. In this
 * file, Back and the change button come back on only in OnPageActivated. Next leads to the EULA
 * page or, in manual mode, straight to the Progress page.
 */
using FlasherGui.FlasherLibrary;
using FlasherGui.Properties;

using log4net;

using System;
using System.Windows.Forms;
using System.IO;
using System.Drawing;

namespace FlasherGui.Pages
{
    /// <summary>
    /// Default wizard page for package version selection.
    /// </summary>
    public class TypicalSummaryPage : WizardPage
    {
        private static ILog log = LogManager.GetLogger(typeof(TypicalSummaryPage));

        // Form controls
        private FlowLayoutPanel clickNextPanel;
        private Label clickLab;
        private Label nextLab;
        private Label toContinueLab;
        private Label readyLab;
        private TableLayoutPanel versionPanel;
        private Label fromLab;
        private Label toLab;
        private Label fromBox;
        private Label toBox;
        private FlowLayoutPanel notePanel;
        private Label note1Lab;
        private Label note2Lab;
        private PictureBox noteImg;
        private Button changeBtn;

        private OpenFileDialog openFileDialog;

        #region Control initialization
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TypicalSummaryPage));
            this.clickNextPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.clickLab = new System.Windows.Forms.Label();
            this.nextLab = new System.Windows.Forms.Label();
            this.toContinueLab = new System.Windows.Forms.Label();
            this.readyLab = new System.Windows.Forms.Label();
            this.versionPanel = new System.Windows.Forms.TableLayoutPanel();
            this.toBox = new System.Windows.Forms.Label();
            this.fromLab = new System.Windows.Forms.Label();
            this.toLab = new System.Windows.Forms.Label();
            this.fromBox = new System.Windows.Forms.Label();
            this.changeBtn = new System.Windows.Forms.Button();
            this.notePanel = new System.Windows.Forms.FlowLayoutPanel();
            this.note1Lab = new System.Windows.Forms.Label();
            this.note2Lab = new System.Windows.Forms.Label();
            this.noteImg = new System.Windows.Forms.PictureBox();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.clickNextPanel.SuspendLayout();
            this.versionPanel.SuspendLayout();
            this.notePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.noteImg)).BeginInit();
            this.SuspendLayout();
            // 
            // clickNextPanel
            // 
            resources.ApplyResources(this.clickNextPanel, "clickNextPanel");
            this.clickNextPanel.Controls.Add(this.clickLab);
            this.clickNextPanel.Controls.Add(this.nextLab);
            this.clickNextPanel.Controls.Add(this.toContinueLab);
            this.clickNextPanel.Name = "clickNextPanel";
            // 
            // clickLab
            // 
            resources.ApplyResources(this.clickLab, "clickLab");
            this.clickLab.Name = "clickLab";
            // 
            // nextLab
            // 
            resources.ApplyResources(this.nextLab, "nextLab");
            this.nextLab.Name = "nextLab";
            // 
            // toContinueLab
            // 
            resources.ApplyResources(this.toContinueLab, "toContinueLab");
            this.toContinueLab.Name = "toContinueLab";
            // 
            // readyLab
            // 
            resources.ApplyResources(this.readyLab, "readyLab");
            this.readyLab.Name = "readyLab";
            // 
            // versionPanel
            // 
            resources.ApplyResources(this.versionPanel, "versionPanel");
            this.versionPanel.Controls.Add(this.toBox, 1, 1);
            this.versionPanel.Controls.Add(this.fromLab, 0, 0);
            this.versionPanel.Controls.Add(this.toLab, 0, 1);
            this.versionPanel.Controls.Add(this.fromBox, 1, 0);
            this.versionPanel.Controls.Add(this.changeBtn, 2, 1);
            this.versionPanel.MaximumSize = new System.Drawing.Size(0, 62);
            this.versionPanel.Name = "versionPanel";
            // 
            // toBox
            // 
            this.toBox.AutoEllipsis = true;
            resources.ApplyResources(this.toBox, "toBox");
            this.toBox.Name = "toBox";
            // 
            // fromLab
            // 
            resources.ApplyResources(this.fromLab, "fromLab");
            this.fromLab.Name = "fromLab";
            // 
            // toLab
            // 
            resources.ApplyResources(this.toLab, "toLab");
            this.toLab.Name = "toLab";
            // 
            // fromBox
            // 
            this.fromBox.AutoEllipsis = true;
            resources.ApplyResources(this.fromBox, "fromBox");
            this.fromBox.Name = "fromBox";
            // 
            // changeBtn
            // 
            resources.ApplyResources(this.changeBtn, "changeBtn");
            this.changeBtn.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.changeBtn.Name = "changeBtn";
            this.changeBtn.UseVisualStyleBackColor = false;
            this.changeBtn.Click += new System.EventHandler(this.changeBtn_Click);
            // 
            // notePanel
            // 
            resources.ApplyResources(this.notePanel, "notePanel");
            this.notePanel.Controls.Add(this.note1Lab);
            this.notePanel.Controls.Add(this.note2Lab);
            this.notePanel.Name = "notePanel";
            // 
            // note1Lab
            // 
            resources.ApplyResources(this.note1Lab, "note1Lab");
            this.note1Lab.Name = "note1Lab";
            // 
            // note2Lab
            // 
            resources.ApplyResources(this.note2Lab, "note2Lab");
            this.note2Lab.Name = "note2Lab";
            // 
            // noteImg
            // 
            this.noteImg.BackgroundImage = global::FlasherGui.Properties.Resources.note_image;
            resources.ApplyResources(this.noteImg, "noteImg");
            this.noteImg.Name = "noteImg";
            this.noteImg.TabStop = false;
            // 
            // openFileDialog
            // 
            this.openFileDialog.DefaultExt = "bin";
            resources.ApplyResources(this.openFileDialog, "openFileDialog");
            // 
            // TypicalSummaryPage
            // 
            this.Controls.Add(this.noteImg);
            this.Controls.Add(this.notePanel);
            this.Controls.Add(this.versionPanel);
            this.Controls.Add(this.readyLab);
            this.Controls.Add(this.clickNextPanel);
            this.Name = "TypicalSummaryPage";
            this.clickNextPanel.ResumeLayout(false);
            this.clickNextPanel.PerformLayout();
            this.versionPanel.ResumeLayout(false);
            this.versionPanel.PerformLayout();
            this.notePanel.ResumeLayout(false);
            this.notePanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.noteImg)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// The width left after the label and button columns caps both version labels, so
        /// AutoEllipsis trims long text instead of widening the row. A height of 0 leaves height
        /// unlimited.
        /// </summary>
        public TypicalSummaryPage()
        {
            InitializeComponent();

            Title = TypicalSummaryPageStrings.title;
            // The filter string has the form "description|pattern", so the dialog lists only *.bin
            // files under the localized description.
            openFileDialog.Filter = FlasherStrings.binFiles + " (*.bin)|*.bin";
            // This must run after InitializeComponent, because both widths come from resources
            // applied there. Example: with a label 100 wide and a button 90 wide, the cap is 490 -
            // 100 - 90 = 300.
            fromBox.MaximumSize = new System.Drawing.Size(490 - fromLab.Size.Width - changeBtn.Size.Width, 0);
            // Size is a struct, so toBox gets its own copy of the same cap, and both rows trim at
            // the same width.
            toBox.MaximumSize = fromBox.MaximumSize;
        }

        #region Event handlers
        /// <summary>
        /// Back and the change button are turned on again here after changeBtn_Click turned them
        /// off. With no package info, Next is left as it was.
        /// </summary>
        protected override void OnPageActivated()
        {
            FIASCOVersion fromVersion;

            BackEnabled = true;
            changeBtn.Enabled = true;

            FIASCOInfo fiascoInfo = Wizard.FiascoInfo;
            if (fiascoInfo == null)
                return; // We haven't checked the server yet
            
            // UpdatePackage reads this property again, so both methods see the same device version
            // only if it does not change in between.
            fromVersion = Wizard.FlasherLib.DeviceSWVersion;

            // null and an empty version get different fixed texts.
            if (fromVersion == null)
            {
                fromBox.Text = FlasherStrings.defaultSWVersion;
            }
            else if (fromVersion.IsEmpty())
            {
                fromBox.Text = FlasherStrings.OSEdition2006;
            }
            else
            {
                fromBox.Text = fromVersion.ToString();
            }

            UpdatePackage();
            // Next is enabled only after both version labels and the note are filled.
            NextEnabled = true;
        }

        protected override void OnBackClicked()
        {
            Wizard.ActivatePage(WizardPageName.ConnectDevice);
        }

        /// <summary>
        /// Manual mode skips the EULA and goes straight to flashing.
        /// </summary>
        protected override void OnNextClicked()
        {
            if (Wizard.FiascoInfo.ManualMode)
            {
                Wizard.ActivatePage(WizardPageName.Progress);
            }
            else
            {
                Wizard.ActivatePage(WizardPageName.EULA);
            }
        }
        #endregion

        #region Auxiliary methods
        /// <summary>
        /// Only the second note label changes; the first keeps its resource text. UpdatePackage
        /// hides both note parts before it decides whether to call this.
        /// </summary>
        private void ShowNote(string text)
        {
            noteImg.Visible = true;
            notePanel.Visible = true;

            note2Lab.Text = text;
        }

        /// <summary>
        /// With no package version, the file name is shown instead. The "latest" suffix is added
        /// only outside manual mode. The note is hidden first and shown only when both versions are
        /// known and the package is the same or older; a newer package shows no note.
        /// </summary>
        private void UpdatePackage()
        {
            FIASCOVersion deviceVersion = Wizard.FlasherLib.DeviceSWVersion;
            FIASCOVersion packageVersion = Wizard.FiascoInfo.Version;

            if (packageVersion != null)
            {
                toBox.Text = packageVersion.ToString();
                // Example: for package version "X" outside manual mode, the label reads "X ("
                // followed by the formatted latest text and ")".
                if (!Wizard.FiascoInfo.ManualMode) toBox.Text += " (" + String.Format(TypicalSummaryPageStrings.latest, packageVersion) + ")";
            }
            else
            {
                // Only the file name is shown, without its directory. Example: a path ending in
                // \image.bin shows "image.bin".
                toBox.Text = new FileInfo(Wizard.FiascoInfo.LocalFile).Name;
            }

            noteImg.Visible = false;
            notePanel.Visible = false;

            if (deviceVersion != null && packageVersion != null)
            {
                if (packageVersion.Equals(deviceVersion))
                {
                    ShowNote(TypicalSummaryPageStrings.alreadyLatest);
                }
                else if (packageVersion < deviceVersion)
                {
                    ShowNote(String.Format(TypicalSummaryPageStrings.olderVersion, deviceVersion));
                }
            }
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// A cancelled dialog changes nothing. Otherwise controls stay off while the Wizard opens
        /// the chosen package.
        /// </summary>
        private void changeBtn_Click(object sender, EventArgs e)
        {
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                changeBtn.Enabled = false;
                BackEnabled = false;
                NextEnabled = false;

                // The controls stay off after this call; this method never turns them back on.
                Wizard.OpenPackage(openFileDialog.FileName);
            }
        }
        #endregion
    }
}
