/*
 * Drives the wizard through its device-side paths and checks what each page shows and does. Each
 * test holds a World for its whole run and does its UI steps inside Ui.Run. Pages are reached from
 * shared starting points (Ui.AtConnectDevice, Ui.AtSummary and the local AtProgress), and their
 * private controls are read by field name through Control and Ui.Field. Mid-run the tests change
 * the world by editing or deleting the device file, moving the server's firmware or putting
 * directories where files should go. They then wait with Ui.WaitFor for the page or control state
 * that should follow.
 */
using System;
using System.IO;
using System.Windows.Forms;
using FlasherGui.FlasherLibrary;
using FlasherGui.Pages;
using Xunit;

namespace FlasherGui.Tests
{
    /// <summary>The jobs that go through the flasher library: detecting the device, opening
    /// packages, the licence page, downloading and flashing.</summary>
    public class DeviceTests
    {
        /// <summary>
        /// Used by every test here to reach one page's control by its field name, for example the
        /// Label in statusLabel of the ConnectDevice page.
        /// </summary>
        static T Control<T>(Flasher wizard, WizardPageName page, string name)
        {
            return Ui.Field<T>(Ui.Page(wizard, page), name);
        }

        [Fact]
        public void ConnectDevicePollsForTheDeviceAndGivesHelpAfterTheWait()
        {
            // device: false, so the page first searches and finds nothing.
            using (World world = new World(device: false))
                Ui.Run(delegate
                {
                    using (Flasher wizard = new Flasher())
                    {
                        wizard.Show();
                        // The 30 s wait for the help text, shortened.
                        Control<Timer>(wizard, WizardPageName.ConnectDevice, "helpTimer").Interval = 300;
                        wizard.ActivatePage(WizardPageName.ConnectDevice);
                        Label status = Control<Label>(wizard, WizardPageName.ConnectDevice, "statusLabel");
                        // While searching, the status ends with the searching text plus two dots,
                        // and Next stays off.
                        Assert.EndsWith(ConnectDevicePageStrings.searching + "..", status.Text);
                        Assert.False(wizard.NextEnabled);
                        Ui.WaitFor(() => status.Text.EndsWith(ConnectDevicePageStrings.helpTimeout));

                        // Once a device with hardware HX-1 appears, the status names it as
                        // Handheld HX-1 and Next turns on.
                        world.Device("HX-1", "HX-1_2023_9.5-1_PR");
                        Ui.WaitFor(() => wizard.NextEnabled);
                        Assert.Contains(ConnectDevicePageStrings.deviceFound + " (Handheld HX-1)", status.Text);

                        // Removing the device file while the page is still active turns Next off
                        // again and shows the not-found text, so the page keeps watching after a
                        // device is found.
                        File.Delete(world.DeviceFile);
                        Ui.WaitFor(() => !wizard.NextEnabled);
                        Assert.Contains(ConnectDevicePageStrings.deviceNotFound, status.Text);
                    }
                });
        }

        [Fact]
        public void LicenceAllowsNextOnlyWhileAccepted()
        {
            using (new World())
                Ui.Run(delegate
                {
                    // Starts on the summary; Next from there leads to the licence page.
                    using (Flasher wizard = Ui.AtSummary())
                    {
                        Ui.Click(wizard, "nextButton");
                        Assert.True(wizard.IsActivePage(WizardPageName.EULA));
                        // The licence box shows the EULA resource text unchanged.
                        Assert.Equal(Properties.Resources.EULA, Control<RichTextBox>(wizard, WizardPageName.EULA, "EULABox").Text);
                        Assert.False(wizard.NextEnabled);
                        // Next follows the accept option: it is on while accepted and off again as
                        // soon as the other option is chosen.
                        Control<RadioButton>(wizard, WizardPageName.EULA, "acceptOpt").Checked = true;
                        Assert.True(wizard.NextEnabled);
                        Control<RadioButton>(wizard, WizardPageName.EULA, "dontAcceptOpt").Checked = true;
                        Assert.False(wizard.NextEnabled);
                        // Back from the licence returns to the summary.
                        Ui.Click(wizard, "backButton");
                        Assert.True(wizard.IsActivePage(WizardPageName.TypicalSummary));
                    }
                });
        }

        /// <summary>Summary, licence accepted, then the Progress page.</summary>
        static Flasher AtProgress(Action atSummary = null)
        {
            Flasher wizard = Ui.AtSummary();
            // Runs while the wizard is still on the summary, before Next, so a test can change the
            // world (for example, move the firmware away) before the download starts.
            if (atSummary != null) atSummary();
            Ui.Click(wizard, "nextButton");
            // Accepting is needed because Next stays off on the licence page until then.
            Control<RadioButton>(wizard, WizardPageName.EULA, "acceptOpt").Checked = true;
            Ui.Click(wizard, "nextButton");
            return wizard;
        }

        [Fact]
        public void FirmwareIsDownloadedWithProgressThenFlashedToTheDevice()
        {
            using (World world = new World())
                Ui.Run(delegate
                {
                    using (Flasher wizard = AtProgress())
                    {
                        Label timeLeft = Control<Label>(wizard, WizardPageName.Progress, "dlTimeLab");
                        // Waits past the empty and dash-ended states of the time-left label, until
                        // it shows an estimate.
                        Ui.WaitFor(() => timeLeft.Text != "" && !timeLeft.Text.EndsWith("-"));
                        Assert.StartsWith(FlasherStrings.timeLeft + ": ", timeLeft.Text);
                        // The download and the flash together may take long, so the wait is up to
                        // 30000 ms.
                        Ui.WaitFor(() => wizard.IsActivePage(WizardPageName.Success), 30000);
                        ProgressBar bar = Control<ProgressBar>(wizard, WizardPageName.Progress, "dlProgressBar");
                        // After success both bars are full: the download bar at its Maximum and
                        // the flash bar at 1000.
                        Assert.Equal(bar.Maximum, bar.Value);
                        Assert.Equal(1000, Control<ProgressBar>(wizard, WizardPageName.Progress, "flashProgressBar").Value);
                        // The device now reports the firmware's version, and both image files were
                        // written beside the device file.
                        Assert.Equal("HX-1_2024_10.2-7_PR", world.DeviceValue("software"));
                        Assert.True(File.Exists(world.DeviceFile + ".img3") && File.Exists(world.DeviceFile + ".img5"));
                        // The server saw a single end request for the session.
                        Assert.Equal("end\n", world.ServerLog("end-requests.log"));
                        Assert.Equal(FlasherStrings.finish, Ui.Field<Button>(wizard, "nextButton").Text);
                    }
                });
        }

        [Fact]
        public void DownloadErrorOffersRetryWhichRenewsTheSession()
        {
            using (World world = new World())
                Ui.Run(delegate
                {
                    string firmware = Path.Combine(world.Server, "fw.bin");
                    // The firmware is moved away while on the summary, so the first download
                    // fails.
                    using (Flasher wizard = AtProgress(() => File.Move(firmware, firmware + ".away")))
                    {
                        Button retry = Control<Button>(wizard, WizardPageName.Progress, "dlRetryBtn");
                        // Retry only becomes visible after the transfer error.
                        Ui.WaitFor(() => retry.Visible);
                        Assert.Equal(ProgressPageStrings.transferError, Control<Label>(wizard, WizardPageName.Progress, "dlStatusLab").Text);
                        // The file is put back before Retry, so the second attempt can succeed.
                        File.Move(firmware + ".away", firmware);
                        retry.PerformClick();
                        Ui.WaitFor(() => wizard.IsActivePage(WizardPageName.Success), 30000);
                        // The log holds fiascofailed before end, so the failed session was closed
                        // with fiascofailed before the retried download ended normally.
                        Assert.Equal("fiascofailed\nend\n", world.ServerLog("end-requests.log"));
                    }
                });
        }

        [Fact]
        public void UnwritableDownloadShowsTheDiskSpaceError()
        {
            using (new World())
                Ui.Run(delegate
                {
                    // A directory at the download's target path makes the file impossible to
                    // write, and the wizard reports this as out of disk space.
                    string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/fiasco.bin";
                    Directory.CreateDirectory(local);
                    try
                    {
                        using (Flasher wizard = AtProgress())
                        {
                            Ui.WaitFor(() => wizard.IsActivePage(WizardPageName.Failure));
                            Assert.Equal(FlasherStrings.errName_OutOfDiskSpace, Control<Label>(wizard, WizardPageName.Failure, "errorLab").Text);
                            // Back goes to the page before the one that failed: the licence.
                            Ui.Click(wizard, "backButton");
                            Assert.True(wizard.IsActivePage(WizardPageName.EULA));
                        }
                    }
                    finally
                    {
                        // Removed in finally so that later tests can write the download again.
                        Directory.Delete(local);
                    }
                });
        }

        [Theory]
        [InlineData(false, FlasherLibErrorCode.WriteFailed)]
        // The device is there, but its software can't be set: the images flash, the update fails.
        [InlineData(true, FlasherLibErrorCode.SoftwareUpdateFailed)]
        public void FlashThatFailsShowsTheLibrarysError(bool deviceRefusesUpdate, FlasherLibErrorCode code)
        {
            using (World world = new World())
                Ui.Run(delegate
                {
                    using (Flasher wizard = AtProgress())
                    {
                        ProgressBar bar = Control<ProgressBar>(wizard, WizardPageName.Progress, "dlProgressBar");
                        // Waits until the download is under way before the device goes away.
                        Ui.WaitFor(() => bar.Value > 0);
                        File.Delete(world.DeviceFile);
                        // Case true: a directory takes the place of the deleted file.
                        if (deviceRefusesUpdate) Directory.CreateDirectory(world.DeviceFile);
                        Ui.WaitFor(() => wizard.IsActivePage(WizardPageName.Failure), 30000);
                        // The expected text is looked up by the resource name errName_ plus the
                        // code, for example errName_WriteFailed.
                        Assert.Equal(FlasherStrings.ResourceManager.GetString("errName_" + code), Control<Label>(wizard, WizardPageName.Failure, "errorLab").Text);
                    }
                });
        }

        [Fact]
        public void LocalFileFromTheOfflinePageIsFlashedWithoutLicence()
        {
            // server: false, so Next on Connect device leads to the offline SelectFile page.
            using (World world = new World(server: false))
                Ui.Run(delegate
                {
                    string package = world.Package(Path.Combine(world.Dir, "local.bin"), "HX-1_2024_11.0-1_PR", "HX-1", 3, 4);
                    using (Flasher wizard = Ui.AtConnectDevice())
                    {
                        Ui.Click(wizard, "nextButton");
                        WizardPage offline = Ui.Page(wizard, WizardPageName.SelectFile);
                        // The dialog's answer is set before Browse opens it.
                        Ui.ChooseFile(Ui.Field<OpenFileDialog>(offline, "openFileDialog"), package);
                        Ui.Field<Button>(offline, "localBrowseBtn").PerformClick();
                        Assert.Equal(package, Ui.Field<TextBox>(offline, "localBox").Text);
                        Assert.True(wizard.NextEnabled);
                        Ui.Click(wizard, "nextButton");
                        Ui.WaitFor(() => wizard.IsActivePage(WizardPageName.TypicalSummary));
                        // A file the user picked puts FiascoInfo in manual mode. The summary shows
                        // HX-1_2024_11.0-1_PR as 2024_11.0-1, without the hardware prefix and the
                        // _PR suffix.
                        Assert.True(wizard.FiascoInfo.ManualMode);
                        Assert.Equal("2024_11.0-1", Control<Label>(wizard, WizardPageName.TypicalSummary, "toBox").Text);
                        // In manual mode, Next on the summary goes straight to Progress and skips
                        // the licence.
                        Ui.Click(wizard, "nextButton");
                        Assert.True(wizard.IsActivePage(WizardPageName.Progress));
                        Ui.WaitFor(() => wizard.IsActivePage(WizardPageName.Success), 30000);
                        Assert.Equal("HX-1_2024_11.0-1_PR", world.DeviceValue("software"));
                        // Flashing leaves the user's own package file in place.
                        Assert.True(File.Exists(package));
                    }
                });
        }

        [Fact]
        public void ChangeButtonOpensAnotherPackageInManualMode()
        {
            using (World world = new World())
                Ui.Run(delegate
                {
                    string package = world.Package(Path.Combine(world.Dir, "other.bin"), "HX-1_2022_8.0-1_PR", "HX-1", 3);
                    using (Flasher wizard = Ui.AtSummary())
                    {
                        WizardPage summary = Ui.Page(wizard, WizardPageName.TypicalSummary);
                        // Set before changeBtn opens the dialog.
                        Ui.ChooseFile(Ui.Field<OpenFileDialog>(summary, "openFileDialog"), package);
                        Ui.Field<Button>(summary, "changeBtn").PerformClick();
                        Ui.WaitFor(() => wizard.NextEnabled);
                        // Change switches to manual mode and makes the picked file the one to
                        // flash.
                        Assert.True(wizard.FiascoInfo.ManualMode);
                        Assert.Equal(package, wizard.TypicalFilePath);
                        Assert.Equal("2022_8.0-1", Ui.Field<Label>(summary, "toBox").Text);
                        // The note compares versions: 2022_8.0-1 is older than the device's
                        // 2023_9.5-1, which fills the format.
                        Assert.Equal(string.Format(TypicalSummaryPageStrings.olderVersion, "2023_9.5-1"), Ui.Field<Label>(summary, "note2Lab").Text);
                    }
                });
        }

        /// <summary>
        /// Cases: HX-2 hardware against an HX-1 device gives InvalidPackage; variant XX gives
        /// UnsupportedVariant; header version 2 gives UnsupportedPackage; no file at all gives
        /// FileError.
        /// </summary>
        [Theory]
        [InlineData("FLASHERPKG 1\nversion HX-2_1_2\nhwid HX-2\nimage 3 4\nabcd\n", FlasherLibErrorCode.InvalidPackage)]
        [InlineData("FLASHERPKG 1\nversion HX-1_1_2\nhwid HX-1\nvariant XX\nimage 3 4\nabcd\n", FlasherLibErrorCode.UnsupportedVariant)]
        [InlineData("FLASHERPKG 2\nversion HX-1_1_2\n", FlasherLibErrorCode.UnsupportedPackage)]
        [InlineData(null, FlasherLibErrorCode.FileError)]
        public void PackageThatDoesNotFitEndsOnTheFailurePage(string content, FlasherLibErrorCode code)
        {
            using (World world = new World())
                Ui.Run(delegate
                {
                    string file = Path.Combine(world.Dir, "pick.bin");
                    // With null content no file is written, so the open fails with FileError.
                    if (content != null) File.WriteAllText(file, content);
                    using (Flasher wizard = Ui.AtConnectDevice())
                    {
                        // Opened directly, without going through a file dialog.
                        wizard.OpenPackage(file);
                        Ui.WaitFor(() => wizard.IsActivePage(WizardPageName.Failure));
                        Assert.Equal(FlasherStrings.ResourceManager.GetString("errName_" + code), Control<Label>(wizard, WizardPageName.Failure, "errorLab").Text);
                        // Back stays enabled after these failures, so another package can be
                        // chosen.
                        Assert.True(wizard.BackEnabled);
                    }
                });
        }
    }
}
