/*
 * Runs a wizard page that waits for the device. While the page is active it polls
 * Wizard.FlasherLib every two seconds and enables Next once a device is found or detection is set
 * to be skipped. A 30-second help timer fires at most once per page instance; after that, the
 * not-found status shows a help message instead of the searching dots. Back and Next both stop the
 * two timers, and Next also starts the data file download.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FlasherGui.Pages
{
    /// <summary>
    /// Page shows instructions for connecting the device with the PC.
    /// Lists message, if device connected, and Next button will be active.
    /// The device is detected automatically.
    /// </summary>
    public class ConnectDevicePage : WizardPage
    {
        private int dotCount = 1;
        private FlowLayoutPanel clickNextPanel;
        private Label clickLab;
        private Label nextLab;
        private Label toContinueLab;
        private Timer detectTimer;
        System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer helpTimer;
        private System.Windows.Forms.TableLayoutPanel stepPanel;
        private Label step3TextLab;
        private Label step2TextLab;
        private Label step1TextLab;
        private Label step4TextLab;
        private Label statusLabel;
        private PictureBox homeImg;
        private PictureBox cableImg;
        private PictureBox chargerImg;
        private PictureBox home2Img;
        /// <summary>
        /// Set only by helpTimer and never cleared, so a later activation keeps the help message
        /// and does not restart helpTimer.
        /// </summary>
        private bool timeOut;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectDevicePage));
            this.clickNextPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.clickLab = new System.Windows.Forms.Label();
            this.nextLab = new System.Windows.Forms.Label();
            this.toContinueLab = new System.Windows.Forms.Label();
            this.detectTimer = new System.Windows.Forms.Timer(this.components);
            this.helpTimer = new System.Windows.Forms.Timer(this.components);
            this.stepPanel = new System.Windows.Forms.TableLayoutPanel();
            this.home2Img = new System.Windows.Forms.PictureBox();
            this.homeImg = new System.Windows.Forms.PictureBox();
            this.cableImg = new System.Windows.Forms.PictureBox();
            this.chargerImg = new System.Windows.Forms.PictureBox();
            this.step3TextLab = new System.Windows.Forms.Label();
            this.step2TextLab = new System.Windows.Forms.Label();
            this.step1TextLab = new System.Windows.Forms.Label();
            this.step4TextLab = new System.Windows.Forms.Label();
            this.statusLabel = new System.Windows.Forms.Label();
            this.clickNextPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.home2Img)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.homeImg)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cableImg)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chargerImg)).BeginInit();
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
            // detectTimer
            // 
            this.detectTimer.Interval = 2000;
            this.detectTimer.Tick += new System.EventHandler(this.detectTimer_Tick);
            // 
            // helpTimer
            // 
            this.helpTimer.Interval = 30000;
            this.helpTimer.Tick += new System.EventHandler(this.helpTimer_Tick);
            // 
            // stepPanel
            // 
            resources.ApplyResources(this.stepPanel, "stepPanel");
            this.stepPanel.MaximumSize = new System.Drawing.Size(565, 180);
            this.stepPanel.Name = "stepPanel";
            // 
            // home2Img
            // 
            this.home2Img.BackgroundImage = global::FlasherGui.Properties.Resources.release_home_button_image;
            resources.ApplyResources(this.home2Img, "home2Img");
            this.home2Img.Name = "home2Img";
            this.home2Img.TabStop = false;
            // 
            // homeImg
            // 
            this.homeImg.BackgroundImage = global::FlasherGui.Properties.Resources.home_button_image;
            resources.ApplyResources(this.homeImg, "homeImg");
            this.homeImg.Name = "homeImg";
            this.homeImg.TabStop = false;
            // 
            // cableImg
            // 
            this.cableImg.BackgroundImage = global::FlasherGui.Properties.Resources.usb_cable_image;
            resources.ApplyResources(this.cableImg, "cableImg");
            this.cableImg.Name = "cableImg";
            this.cableImg.TabStop = false;
            // 
            // chargerImg
            // 
            this.chargerImg.BackgroundImage = global::FlasherGui.Properties.Resources.no_charger_image;
            resources.ApplyResources(this.chargerImg, "chargerImg");
            this.chargerImg.Name = "chargerImg";
            this.chargerImg.TabStop = false;
            // 
            // step3TextLab
            // 
            resources.ApplyResources(this.step3TextLab, "step3TextLab");
            this.step3TextLab.Name = "step3TextLab";
            // 
            // step2TextLab
            // 
            resources.ApplyResources(this.step2TextLab, "step2TextLab");
            this.step2TextLab.Name = "step2TextLab";
            // 
            // step1TextLab
            // 
            resources.ApplyResources(this.step1TextLab, "step1TextLab");
            this.step1TextLab.Name = "step1TextLab";
            // 
            // step4TextLab
            // 
            resources.ApplyResources(this.step4TextLab, "step4TextLab");
            this.step4TextLab.Name = "step4TextLab";
            // 
            // statusLabel
            // 
            resources.ApplyResources(this.statusLabel, "statusLabel");
            this.statusLabel.Name = "statusLabel";
            // 
            // ConnectDevicePage
            // 
            this.Controls.Add(this.step1TextLab);
            this.Controls.Add(this.step2TextLab);
            this.Controls.Add(this.step3TextLab);
            this.Controls.Add(this.chargerImg);
            this.Controls.Add(this.homeImg);
            this.Controls.Add(this.home2Img);
            this.Controls.Add(this.step4TextLab);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.stepPanel);
            this.Controls.Add(this.clickNextPanel);
            this.Controls.Add(this.cableImg);
            this.Name = "ConnectDevicePage";
            resources.ApplyResources(this, "$this");
            this.clickNextPanel.ResumeLayout(false);
            this.clickNextPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.home2Img)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.homeImg)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cableImg)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chargerImg)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        public ConnectDevicePage()
        {
            InitializeComponent();
            Title = ConnectDevicePageStrings.title;
        }

        protected override void OnPageActivated()
        {
            Wizard.BackEnabled = true;
            Wizard.NextEnabled = false;
            helpTimer.Enabled = !timeOut;
            detectTimer.Start();
            DetectDevice();
        }

        protected override void OnBackClicked()
        {
            helpTimer.Stop();
            detectTimer.Stop();
            Wizard.ActivatePage(WizardPageName.Welcome);
        }

        protected override void OnNextClicked()
        {
            base.BackEnabled = false;
            base.NextEnabled = false;
            helpTimer.Stop();
            detectTimer.Stop();

            // Start file download.
            Wizard.DataFileUtils.DataFileDownloadStart(false);
        }

        private void DetectDevice()
        {
            // FlasherLib.DetectDevice is called every time, even when SkipDeviceDetect is set.
            // detectTimer keeps running after a device is found, so a removed device disables Next
            // again on the next tick.
            if (Wizard.FlasherLib.DetectDevice() || Wizard.Config.SkipDeviceDetect)
            {
                statusLabel.Text = ConnectDevicePageStrings.status + ConnectDevicePageStrings.deviceFound + " (" + Wizard.FlasherLib.DeviceName + ")";
                clickNextPanel.Visible = true;
                NextEnabled = true;
                helpTimer.Stop();
            }
            else
            {
                statusLabel.Text = ConnectDevicePageStrings.status + ConnectDevicePageStrings.deviceNotFound;
                if (timeOut)
                {
                    statusLabel.Text += " " + ConnectDevicePageStrings.helpTimeout;
                }
                else
                {
                    // Appends dotCount + 1 dots, then advances dotCount modulo 3. A value of 1
                    // gives ".." and becomes 2, 2 gives "..." and becomes 0, and 0 gives "." and
                    // becomes 1.
                    statusLabel.Text += " " + ConnectDevicePageStrings.searching + new string('.', dotCount + 1);
                    dotCount = ++dotCount % 3;
                }
                clickNextPanel.Visible = false;
                NextEnabled = false;
            }
        }

        private void detectTimer_Tick(object sender, EventArgs e)
        {
            DetectDevice();
        }

        private void helpTimer_Tick(object sender, EventArgs e)
        {
            timeOut = true;
            helpTimer.Stop();
        }
    }
}
