/*
 * Covers what the .config and the settings dialog change: which flasher library is loaded, the
 * General options applied at start, the proxy dialog's checks and how it saves them, the failure
 * page's layouts and buttons, and rebuilding the pages for another language. Each test pairs a
 * World with a Settings, which writes the General section and puts the file back when disposed.
 * Tests that switch the UI culture restore it in finally, because it stays set on the thread after
 * the test.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using FlasherGui.Config;
using FlasherGui.FlasherLibrary;
using FlasherGui.Pages;
using Xunit;

namespace FlasherGui.Tests
{
    /// <summary>Settings of the .config, the proxy dialog, the failure page and the language
    /// switch.</summary>
    public class SettingsTests
    {
        [Fact]
        public void FlasherLibFromTheConfigDetectsAndFlashesThroughTheOlderCalls()
        {
            // flasherLibFile is taken from the program's folder (the test host's here): climb out.
            string up = "";
            // Adds one ../ for each level above Application.StartupPath. For example, /a/b gives
            // ../../, which reaches the root, and the assembly's path without its leading slash is
            // then appended to it.
            for (string d = Application.StartupPath; Path.GetDirectoryName(d) != null; d = Path.GetDirectoryName(d)) up += "../";
            string exe = up + typeof(Flasher).Assembly.Location.TrimStart('/');
            // The native stand-in still calls the listeners of an earlier test's FlasherLib,
            // which may be collected by now: a live one takes their place.
            FlasherLib listeners = new FlasherLib();
            using (World world = new World(server: false))
            using (new Settings("flasherLibFile=\"" + exe + "\" flasherLibClass=\"FlasherLib_Old\""))
                Ui.Run(delegate
                {
                    string package = world.Package(Path.Combine(world.Dir, "local.bin"), "HX-1_2024_11.0-1_PR", "HX-1", 3, 4);
                    using (Flasher wizard = Ui.AtConnectDevice())
                    {
                        // The class name in the config selects FlasherLib_Old.
                        Assert.Equal("FlasherLib_Old", wizard.FlasherLib.GetType().Name);
                        Assert.Equal("Handheld HX-1", wizard.DeviceName);
                        // Next leaves Connect device as the program does, which stops its polling:
                        // a later test's device would otherwise get this library's errors.
                        Ui.Click(wizard, "nextButton");
                        wizard.OpenPackage(package);
                        Assert.True(wizard.IsActivePage(WizardPageName.TypicalSummary));
                        Ui.Click(wizard, "nextButton");
                        Ui.WaitFor(() => wizard.IsActivePage(WizardPageName.Success), 30000);
                        Assert.Equal("HX-1_2024_11.0-1_PR", world.DeviceValue("software"));
                    }
                });
            // Keeps listeners reachable until the whole test has finished.
            GC.KeepAlive(listeners);
        }

        [Fact]
        public void GeneralSettingsTakeEffectAtStart()
        {
            // Saved so that finally can put it back.
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            using (World world = new World(device: false))
            using (new Settings("forceOffline=\"true\" skipDeviceDetect=\"true\" disableAutoUpdate=\"true\" langID=\"fi-FI\" " +
                "proxyState=\"Custom\" proxyURL=\"proxy.example\" proxyPort=\"3128\""))
                Ui.Run(delegate
                {
                    try
                    {
                        using (Flasher wizard = Ui.AtConnectDevice())
                        {
                            Assert.Equal("fi-FI", Thread.CurrentThread.CurrentUICulture.Name);
                            // Custom is written as 2, its position in ProxyMode, followed by host
                            // and port.
                            Assert.Equal("2 proxy.example 3128\n", world.ServerLog("proxy.log"));
                            // After a pause, disableAutoUpdate is visible: the Update page never
                            // started downloading and its status is empty.
                            Ui.Pump(300);
                            Assert.False(Ui.Field<bool>(Ui.Page(wizard, WizardPageName.Update), "downloading"));
                            Assert.Equal("", Ui.Field<Label>(Ui.Page(wizard, WizardPageName.Update), "statusLab").Text);
                            // forceOffline sends Next to SelectFile and leaves FiascoInfo null.
                            Ui.Click(wizard, "nextButton");
                            Assert.True(wizard.IsActivePage(WizardPageName.SelectFile));
                            Assert.Null(wizard.FiascoInfo);
                        }
                        // With no langID the UI culture stays as it was.
                        using (new Settings(""))
                        using (new Flasher())
                            Assert.Equal("fi-FI", Thread.CurrentThread.CurrentUICulture.Name);
                    }
                    finally
                    {
                        Thread.CurrentThread.CurrentUICulture = culture;
                    }
                });
        }

        [Fact]
        public void ProxyDialogChecksItsEntriesSavesThemAndTheNextStartReadsThem()
        {
            using (World world = new World(server: true))
            using (new Settings("proxyState=\"Disable\" skipDeviceDetect=\"true\""))
                Ui.Run(delegate
                {
                    List<string> messages = new List<string>();
                    // Set inside the dialog handler and checked after the wizard has closed.
                    bool directShown = false, openAfterBadPort = false, openAfterBadHost = false;
                    using (Flasher wizard = new Flasher())
                    {
                        wizard.Show();
                        wizard.ActivatePage(WizardPageName.SelectFile);
                        Ui.OnDialog(delegate (Form form)
                        {
                            directShown = Ui.Field<RadioButton>(form, "directBtn").Checked;
                            Ui.Field<RadioButton>(form, "customBtn").Checked = true;
                            Ui.Field<TextBox>(form, "hostBox").Text = "proxy.example";
                            // Port 70000 is above 65535, so OK shows a message and the dialog
                            // stays open.
                            Ui.Field<TextBox>(form, "portBox").Text = "70000";
                            Ui.Answer(DialogResult.OK, messages);
                            Ui.Field<Button>(form, "OKBtn").PerformClick();
                            openAfterBadPort = form.Visible;
                            // A host containing a space is refused in the same way.
                            Ui.Field<TextBox>(form, "hostBox").Text = "bad host";
                            Ui.Field<TextBox>(form, "portBox").Text = "8080";
                            Ui.Answer(DialogResult.OK, messages);
                            Ui.Field<Button>(form, "OKBtn").PerformClick();
                            openAfterBadHost = form.Visible;
                            Ui.Field<TextBox>(form, "hostBox").Text = "proxy.example";
                            // With a valid host and port, OK closes the dialog and applies the
                            // proxy.
                            Ui.Field<Button>(form, "OKBtn").PerformClick();
                        });
                        Ui.Field<Button>(Ui.Page(wizard, WizardPageName.SelectFile), "proxyBtn").PerformClick();
                        // OK ended the dialog: the wizard takes clicks again.
                        Ui.Click(wizard, "backButton");
                        Assert.True(wizard.IsActivePage(WizardPageName.ConnectDevice));
                    }
                    Assert.True(directShown && openAfterBadPort && openAfterBadHost);
                    Assert.Contains(ProxyFormStrings.invalidProxyPort + "70000", messages[0]);
                    Assert.Contains(ProxyFormStrings.invalidProxyURL + "bad host", messages[1]);
                    // The last proxy entry applied is Custom (2) with the new host and port.
                    Assert.EndsWith("2 proxy.example 8080\n", world.ServerLog("proxy.log"));

                    // A new Flasher reads the saved values, and skipDeviceDetect from the original
                    // settings is kept alongside them.
                    using (Flasher next = new Flasher())
                    {
                        Assert.Equal(ProxyMode.Custom, next.Config.ProxyState);
                        Assert.Equal("proxy.example", next.Config.ProxyHost);
                        Assert.Equal(8080, next.Config.ProxyPort);
                        Assert.True(next.Config.SkipDeviceDetect);
                    }
                });
        }

        [Fact]
        public void FailurePageShowsEachRuleWithItsButtons()
        {
            using (World world = new World())
                Ui.Run(delegate
                {
                    using (Flasher wizard = Ui.AtSummary())
                    {
                        WizardPage failure = Ui.Page(wizard, WizardPageName.Failure);
                        Label steps = Ui.Field<Label>(failure, "stepLab");
                        TableLayoutPanel table = Ui.Field<TableLayoutPanel>(failure, "stepTable");

                        // Recoverable with one step: Back resumes the page before.
                        wizard.ShowFlasherLibError(new FlasherLibException_InvalidPackage("HX"));
                        Assert.Equal(FlasherStrings.errName_InvalidPackage, Ui.Field<Label>(failure, "errorLab").Text);
                        Assert.Equal(string.Format(FlasherStrings.errDesc_InvalidPackage, "HX"), Ui.Field<Label>(failure, "descLab").Text);
                        // A single step is shown in stepLab; the numbered table stays hidden.
                        Assert.True(steps.Visible && !table.Visible);
                        Assert.Equal(FlasherStrings.errStep_SelectAnotherFile, steps.Text);
                        Assert.True(wizard.BackEnabled && !wizard.NextEnabled);
                        Ui.Click(wizard, "backButton");
                        Assert.True(wizard.IsActivePage(WizardPageName.TypicalSummary));

                        // Several steps are numbered; the clock error's Next asks the server again.
                        wizard.ShowFlasherLibError(new FlasherLibException_ClockMaladjusted());
                        Assert.True(table.Visible && !steps.Visible);
                        Assert.Equal("1. " + FlasherStrings.errStep_SetTime + " 2. " + FlasherStrings.errStep_TryAgain, Ui.AllText(table).Trim());
                        // Cleared, so the NotNull below proves that Next fetched new info from the
                        // server.
                        wizard.FiascoInfo = null;
                        Ui.Click(wizard, "nextButton");
                        Assert.True(wizard.IsActivePage(WizardPageName.TypicalSummary));
                        Assert.NotNull(wizard.FiascoInfo);

                        // A code with no rule shows the unknown error, which is fatal: Finish closes.
                        wizard.ShowFlasherLibError(new FlasherLibException(FlasherLibErrorCode.OutOfMemory));
                        Assert.Equal(FlasherStrings.errName_UnknownError, Ui.Field<Label>(failure, "errorLab").Text);
                        // Back and Cancel are both off, and Next reads Finish and closes the
                        // wizard.
                        Assert.False(wizard.BackEnabled || wizard.CancelEnabled);
                        Assert.Equal(FlasherStrings.finish, Ui.Field<Button>(wizard, "nextButton").Text);
                        Ui.Click(wizard, "nextButton");
                        Assert.False(wizard.Visible);
                    }
                });
        }

        [Fact]
        public void ResetLanguageRebuildsEveryPageAndShowsTheSamePage()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            using (new World())
                Ui.Run(delegate
                {
                    try
                    {
                        using (Flasher wizard = Ui.AtSummary())
                        {
                            WizardPage before = Ui.Page(wizard, WizardPageName.TypicalSummary);
                            // Rebuilds the pages under de-DE while TypicalSummary is active.
                            wizard.ResetLanguage("de-DE");
                            Assert.Equal("de-DE", Thread.CurrentThread.CurrentUICulture.Name);
                            WizardPage after = Ui.Page(wizard, WizardPageName.TypicalSummary);
                            Assert.NotSame(before, after);
                            Assert.True(after.Visible && wizard.IsActivePage(WizardPageName.TypicalSummary));
                            // Twelve pages after the rebuild: one for each WizardPageName except
                            // None.
                            Assert.Equal(12, Ui.Field<Panel>(wizard, "wizardPanel").Controls.Count);
                            // The header shows the new page's title.
                            Assert.Equal(after.Title, Ui.Field<Label>(wizard, "titleLabel").Text);
                        }
                    }
                    finally
                    {
                        Thread.CurrentThread.CurrentUICulture = culture;
                    }
                });
        }
    }
}
