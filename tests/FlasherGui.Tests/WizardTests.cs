/*
 * Four xUnit tests drive the Flasher wizard on the UI thread through Ui.Run, each inside a World
 * that names the test's device file and server folder to the program through environment variables
 * before the wizard is built. The tests press buttons by their private field names and read
 * private pages and fields by reflection. They then check which page is active, what the wizard
 * shows, and what it logs. The World is disposed only after Ui.Run has returned, so its folder
 * outlives the test body.
 */
using System;
using System.IO;
using System.Windows.Forms;
using FlasherGui.Pages;
using Xunit;

namespace FlasherGui.Tests
{
    public class WizardTests
    {
        [Fact]
        public void StartShowsSplashWithItsBackgroundAndNextLeadsToWelcome()
        {
            // The World is created before Ui.Run so its environment variables are already set when
            // the wizard starts.
            using (new World())
                Ui.Run(delegate
                {
                    using (Flasher wizard = new Flasher())
                    {
                        wizard.Show();
                        Assert.True(wizard.IsActivePage(WizardPageName.Splash));
                        // One pixel at (5, 5) tells the splash image apart from the ordinary
                        // background, which the next assertion rules out.
                        Assert.Equal(Properties.Resources.start.GetPixel(5, 5), ((System.Drawing.Bitmap)wizard.BackgroundImage).GetPixel(5, 5));
                        Assert.NotEqual(Properties.Resources.background.GetPixel(5, 5), ((System.Drawing.Bitmap)wizard.BackgroundImage).GetPixel(5, 5));
                        Assert.False(wizard.BackEnabled);
                        Ui.Click(wizard, "nextButton");
                        Assert.True(wizard.IsActivePage(WizardPageName.Welcome));
                        Assert.IsType<WelcomePage>(Ui.Page(wizard, WizardPageName.Welcome));
                    }
                });
        }

        [Fact]
        public void WelcomeNextGoesThroughTheUpdateCheckToConnectDevice()
        {
            using (new World())
                Ui.Run(delegate
                {
                    using (Flasher wizard = new Flasher())
                    {
                        wizard.Show();
                        Ui.Click(wizard, "nextButton");
                        Assert.False(wizard.BackEnabled);
                        // The update check finishes off the UI thread, so WaitFor pumps messages
                        // until the Update page's private success field turns true, or throws
                        // after 15 seconds.
                        Ui.WaitFor(() => Ui.Field<bool>(Ui.Page(wizard, WizardPageName.Update), "success"));
                        Ui.Click(wizard, "nextButton");
                        Assert.True(wizard.IsActivePage(WizardPageName.ConnectDevice));
                        // Next leaves Update for Connect device, yet Back from there is expected
                        // to land on Welcome rather than on Update.
                        Assert.Equal(WizardPageName.Update, wizard.LastPage);
                        Ui.Click(wizard, "backButton");
                        Assert.True(wizard.IsActivePage(WizardPageName.Welcome));
                    }
                });
        }

        [Fact]
        public void EveryPageOpensByName()
        {
            using (new World())
                Ui.Run(delegate
                {
                    using (Flasher wizard = new Flasher())
                    {
                        wizard.Show();
                        // Backwards, so the Update page is not entered from Welcome (which skips it).
                        for (WizardPageName name = WizardPageName.Failure; name > WizardPageName.None; name--)
                        {
                            // The loop relies on the enum order: every value from Failure down to
                            // the one just above None is a page.
                            wizard.ActivatePage(name);
                            // Pumping for 50 ms lets queued messages from the page switch run
                            // before visibility and title are checked.
                            Ui.Pump(50);
                            Assert.True(wizard.IsActivePage(name));
                            Assert.True(Ui.Page(wizard, name).Visible);
                            Assert.Equal(Ui.Page(wizard, name).Title, Ui.Field<Label>(wizard, "titleLabel").Text);
                        }
                    }
                });
        }

        [Fact]
        public void LogConfigInTheWorkingFolderStartsTheLog()
        {
            // The log is deleted first, so the assertions can only match text written by this run.
            string logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FlasherGui.log");
            File.Delete(logFile);
            using (World world = new World())
            {
                string home = Environment.CurrentDirectory;
                // The config is copied into the world folder, which becomes the current directory,
                // because the test is about a config found in the working folder.
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.config"), Path.Combine(world.Dir, "log.config"));
                Environment.CurrentDirectory = world.Dir;
                try
                {
                    // Building and disposing a wizard is all this test needs to have the log
                    // written.
                    Ui.Run(delegate { using (new Flasher()) { } });
                }
                finally
                {
                    // Restoring the directory and resetting log4net keeps later tests from running
                    // in a deleted folder or logging to this file.
                    Environment.CurrentDirectory = home;
                    log4net.LogManager.ResetConfiguration();
                }
                // log4net takes the log file's relative path from the program's folder.
                string log = File.ReadAllText(logFile);
                Assert.Contains("Logging started", log);
                Assert.Contains("Application version: 1.0.0.0", log);
            }
        }
    }
}
