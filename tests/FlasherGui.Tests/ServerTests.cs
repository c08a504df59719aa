/*
 * Exercises the wizard's steps that talk to the update server: the program's own update check, the
 * firmware lookup that picks the page after Connect device, the summary's version notes, the
 * offline fallback and reconnect, cancelling a running download, and session verification through
 * DataFileUtils. Each test sets the server's behaviour by creating its directory, writing
 * catalogue lines with world.Catalogue or moving files. Results are read from page labels,
 * FiascoInfo and the server's logs. Questions and dialogs are answered ahead of time with
 * Ui.Answer and Ui.OnDialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using FlasherGui.Pages;
using Xunit;

namespace FlasherGui.Tests
{
    /// <summary>The jobs that ask the update server: the update check, the firmware lookup,
    /// reconnecting, cancelling a download and session verification.</summary>
    public class ServerTests
    {
        /// <summary>
        /// Looks up Update page text by resource key, for example noConnection.
        /// </summary>
        static string UpdateText(string key) { return UpdatePageStrings.ResourceManager.GetString(key); }

        static Label UpdateStatus(Flasher wizard)
        {
            return Ui.Field<Label>(Ui.Page(wizard, WizardPageName.Update), "statusLab");
        }

        [Fact]
        public void UpdateCheckFindsTheProgramUpToDateOrUnreachableWithRetry()
        {
            // Starts with no server, so the first check cannot connect.
            using (World world = new World(server: false))
                Ui.Run(delegate
                {
                    using (Flasher wizard = new Flasher())
                    {
                        wizard.Show();
                        wizard.ActivatePage(WizardPageName.Update);
                        // After a failed check the page's cancel button serves as Retry.
                        Button retry = Ui.Field<Button>(Ui.Page(wizard, WizardPageName.Update), "cancelBtn");
                        // The worker sets the status and frees the buttons in two Invokes.
                        Ui.WaitFor(() => UpdateStatus(wizard).Text == UpdateText("noConnection") && retry.Enabled && wizard.NextEnabled);
                        // After the failure the button's text is the retry text.
                        Assert.Equal(UpdateText("retryBtnText"), retry.Text);

                        // Catalogue version 1.3-beta cannot be parsed: the status says so, and
                        // Retry and Next stay enabled.
                        Directory.CreateDirectory(world.Server);
                        world.Catalogue("program 1.3-beta FlasherGui.exe");
                        retry.PerformClick();
                        Ui.WaitFor(() => UpdateStatus(wizard).Text == UpdateText("unableToParseDatafile") && retry.Enabled && wizard.NextEnabled);
                        world.Catalogue("program 1.0.0.0 FlasherGui.exe");
                        retry.PerformClick();
                        Ui.WaitFor(() => UpdateStatus(wizard).Text == UpdateText("upToDate"));
                        Ui.Click(wizard, "nextButton");
                        Assert.True(wizard.IsActivePage(WizardPageName.ConnectDevice));
                    }
                });
        }

        [Fact]
        public void NewerProgramDeclinedGoesOnAndAcceptedIsDownloadedStartedAndExits()
        {
            using (World world = new World())
            {
                // The new program is a script that leaves a mark when it is started.
                string started = Path.Combine(world.Dir, "started");
                // The padding of 40000 # characters makes the file large enough that the progress
                // bar ends with a Maximum above 30.
                world.Catalogue("program 1.2.0.0 new.exe");
                File.WriteAllText(Path.Combine(world.Server, "new.exe"), "#!/bin/sh\ntouch '" + started + "'\n" + new string('#', 40000) + "\n");
                string downloaded = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/flasher.exe";
                // Deleted first, so the declined run can show that nothing was downloaded.
                File.Delete(downloaded);
                Ui.Run(delegate
                {
                    List<string> asked = new List<string>();
                    // The offer is declined: the wizard goes on to Connect device without
                    // downloading.
                    Ui.Answer(DialogResult.No, asked);
                    using (Flasher wizard = new Flasher())
                    {
                        wizard.Show();
                        wizard.ActivatePage(WizardPageName.Update);
                        Ui.WaitFor(() => wizard.IsActivePage(WizardPageName.ConnectDevice));
                        // The question names the offered version.
                        Assert.Contains("1.2.0.0", asked[0]);
                        Assert.False(File.Exists(downloaded));
                        // Coming back, the page can be left or the check retried.
                        wizard.ActivatePage(WizardPageName.Update);
                        Assert.True(wizard.BackEnabled && wizard.NextEnabled && Ui.Field<Button>(Ui.Page(wizard, WizardPageName.Update), "cancelBtn").Enabled);
                    }

                    // Accepting run: Yes to the offer. The restart notice is recorded, the
                    // downloaded file is made executable so it can be started, and the notice is
                    // closed with OK. A last Yes answers the final question.
                    Ui.Answer(DialogResult.Yes, asked);
                    Ui.OnDialog(delegate (Form restartNotice)
                    {
                        asked.Add(Ui.AllText(restartNotice));
                        System.Diagnostics.Process.Start("chmod", "+x " + downloaded).WaitForExit();
                        restartNotice.DialogResult = DialogResult.OK;
                    });
                    Ui.Answer(DialogResult.Yes, asked);
                    // Not in a using block, because this wizard hides itself once it has started
                    // the new program.
                    Flasher accepting = new Flasher();
                    accepting.Show();
                    Ui.WaitFor(() => !accepting.Visible, 20000);
                    // Four texts in all: the declined question and three from the accepting run.
                    Assert.Equal(4, asked.Count);
                    // The downloaded file begins with the server's script.
                    Assert.StartsWith(File.ReadAllText(Path.Combine(world.Server, "new.exe")), File.ReadAllText(downloaded));
                    ProgressBar bar = Ui.Field<ProgressBar>(Ui.Page(accepting, WizardPageName.Update), "progBar");
                    Assert.Equal(bar.Maximum, bar.Value);
                    Assert.True(bar.Maximum > 30);
                    // The mark shows that the downloaded program was started.
                    Ui.WaitFor(() => File.Exists(started));
                    File.Delete(downloaded);
                });
            }
        }

        /// <summary>
        /// The last number is the session error bits, in ServerError's values: 1 hardware invalid,
        /// 2 timestamp, 4 too many failures. For 6 (2|4) the clock error page wins. With 0 there is
        /// no refusal, and the only firmware is for HX-2, so the HX-1 device is sent to SelectFile.
        /// </summary>
        [Theory]
        [InlineData("refuse HX-1 1", WizardPageName.UnsupportedDevice)]
        [InlineData("refuse HX-1 2", WizardPageName.Failure)]
        [InlineData("refuse HX-1 4", WizardPageName.TooManyFailures)]
        [InlineData("refuse HX-1 6", WizardPageName.Failure)]
        [InlineData("refuse HX-1 0", WizardPageName.SelectFile)]
        public void RefusedDeviceLeadsToItsPage(string refusal, WizardPageName page)
        {
            using (World world = new World())
            {
                world.Catalogue(refusal, "firmware HX-2 HX-2_2024_1.0-1_PR fw.bin");
                Ui.Run(delegate
                {
                    using (Flasher wizard = Ui.AtConnectDevice())
                    {
                        Ui.Click(wizard, "nextButton");
                        Assert.True(wizard.IsActivePage(page));
                        if (page == WizardPageName.Failure)
                            Assert.Equal(FlasherStrings.errName_ClockMaladjusted, Ui.Field<Label>(Ui.Page(wizard, page), "errorLab").Text);
                    }
                });
            }
        }

        [Fact]
        public void KnownDeviceGetsTheSummaryWithBothVersionsAndTheMatchingNote()
        {
            using (World world = new World())
                Ui.Run(delegate
                {
                    using (Flasher wizard = Ui.AtSummary())
                    {
                        WizardPage summary = Ui.Page(wizard, WizardPageName.TypicalSummary);
                        // Versions are shown without the hardware prefix and the _PR suffix; toBox
                        // adds the latest marker.
                        Assert.Equal("2023_9.5-1", Ui.Field<Label>(summary, "fromBox").Text);
                        Assert.Equal("2024_10.2-7 (" + string.Format(TypicalSummaryPageStrings.latest, "2024_10.2-7") + ")", Ui.Field<Label>(summary, "toBox").Text);
                        // No note while the device is older than the offered firmware.
                        Assert.False(Ui.Field<Panel>(summary, "notePanel").Visible);
                        Assert.False(wizard.FiascoInfo.ManualMode);
                        // FileSize is the length of fw.bin on disk.
                        Assert.Equal(new FileInfo(Path.Combine(world.Server, "fw.bin")).Length, wizard.FiascoInfo.FileSize);
                    }
                    // A device already on 2024_10.2-7 gets alreadyLatest. One on 2025_1.0-1 gets
                    // olderVersion, filled with the device's version.
                    world.Device("HX-1", "HX-1_2024_10.2-7_PR");
                    using (Flasher wizard = Ui.AtSummary())
                        Assert.Equal(TypicalSummaryPageStrings.alreadyLatest, Ui.Field<Label>(Ui.Page(wizard, WizardPageName.TypicalSummary), "note2Lab").Text);
                    world.Device("HX-1", "HX-1_2025_1.0-1_PR");
                    using (Flasher wizard = Ui.AtSummary())
                        Assert.Equal(string.Format(TypicalSummaryPageStrings.olderVersion, "2025_1.0-1"), Ui.Field<Label>(Ui.Page(wizard, WizardPageName.TypicalSummary), "note2Lab").Text);
                });
        }

        [Fact]
        public void NoServerLeadsOfflineAndReconnectAsksAgain()
        {
            using (World world = new World(server: false))
                Ui.Run(delegate
                {
                    using (Flasher wizard = Ui.AtConnectDevice())
                    {
                        Ui.Click(wizard, "nextButton");
                        Assert.True(wizard.IsActivePage(WizardPageName.SelectFile));
                        // On the offline page, Next is off until an option is chosen.
                        Assert.False(wizard.NextEnabled);

                        // The server only appears now; choosing reconnect asks it again and
                        // reaches the summary.
                        Directory.CreateDirectory(world.Server);
                        world.Catalogue("firmware HX-1 HX-1_2024_10.2-7_PR fw.bin");
                        world.Package(Path.Combine(world.Server, "fw.bin"), "HX-1_2024_10.2-7_PR", "HX-1", 3);
                        Ui.Field<RadioButton>(Ui.Page(wizard, WizardPageName.SelectFile), "reconnectOpt").Checked = true;
                        Assert.True(wizard.NextEnabled);
                        Ui.Click(wizard, "nextButton");
                        Assert.True(wizard.IsActivePage(WizardPageName.TypicalSummary));
                    }
                });
        }

        [Fact]
        public void CancelAsksFirstNoLetsTheDownloadGoOnAndYesStopsIt()
        {
            using (World world = new World())
            {
                world.Package(Path.Combine(world.Server, "fw.bin"), "HX-1_2024_10.2-7_PR", "HX-1", 3, 5, 0, 1, 2, 4, 3, 3, 3, 3);
                Ui.Run(delegate
                {
                    // The same steps run twice: first answering No to the cancel question, then
                    // Yes.
                    foreach (DialogResult answer in new[] { DialogResult.No, DialogResult.Yes })
                    {
                        // Not in a using block: the Yes pass ends with Cancel closing the window,
                        // and the No pass disposes it explicitly.
                        Flasher wizard = Ui.AtSummary();
                        // Jumps straight to Progress and skips the licence.
                        wizard.ActivatePage(WizardPageName.Progress);
                        ProgressBar bar = Ui.Field<ProgressBar>(Ui.Page(wizard, WizardPageName.Progress), "dlProgressBar");
                        // Kept so the test can check after the cancel that FiascoInfo was not
                        // replaced.
                        FIASCOInfo info = wizard.FiascoInfo;
                        Ui.WaitFor(() => bar.Value > 0);
                        // Queued before the click that brings up the question.
                        Ui.Answer(answer);
                        // The window is still open while the download thread gets ServerLib's
                        // answer to the cancel (the file it was writing is gone then).
                        if (answer == DialogResult.Yes)
                            wizard.Closing += delegate { Ui.WaitFor(() => !File.Exists(info.LocalFile)); Ui.Pump(500); };
                        Ui.Click(wizard, "cancelButton");
                        if (answer == DialogResult.No)
                        {
                            Assert.True(wizard.Visible);
                            Ui.WaitFor(() => wizard.IsActivePage(WizardPageName.Success), 30000);
                            wizard.Dispose();
                            continue;
                        }
                        Assert.False(wizard.Visible);
                        // The server sees end for the session and then fiascocanceled for the
                        // download.
                        Assert.Equal("end\nfiascocanceled\n", world.ServerLog("end-requests.log"));
                        // The thread ended there: no session renewal and no second download.
                        Ui.Pump(1000);
                        Assert.Same(info, wizard.FiascoInfo);
                        // The partly written download was removed.
                        Assert.False(File.Exists(info.LocalFile));
                    }
                });
            }
        }

        [Fact]
        public void SessionVerificationHandsTheServersAnswerToTheCaller()
        {
            using (World world = new World())
                Ui.Run(delegate
                {
                    using (Flasher wizard = Ui.AtSummary())
                    {
                        List<object> answers = new List<object>();
                        RunWorkerCompletedEventHandler handler = delegate (object s, RunWorkerCompletedEventArgs e) { answers.Add(e.Result); };
                        // Returns true at once; the result arrives later through the handler.
                        Assert.True(wizard.DataFileUtils.VerifySessionStart(handler));
                        Ui.WaitFor(() => answers.Count == 1);
                        Assert.Equal(ServerError.Ok, answers[0]);

                        // A refusal with bit 4 makes the same call hand back TooManyFailures, and
                        // the wizard moves to that page.
                        world.Catalogue("refuse HX-1 4");
                        wizard.DataFileUtils.VerifySessionStart(handler);
                        Ui.WaitFor(() => answers.Count == 2);
                        Assert.Equal(ServerError.TooManyFailures, answers[1]);
                        Assert.True(wizard.IsActivePage(WizardPageName.TooManyFailures));
                    }
                });
        }
    }
}
