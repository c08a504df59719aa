using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FlasherGui.Tests
{
    /// <summary>
    /// Runs every test body on one UI thread and pumps its messages while the test waits, so the
    /// wizard's Invoke calls and worker completions get through. Dialogs are answered by
    /// handlers queued with OnDialog.
    /// </summary>
    static class Ui
    {
        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        static readonly Queue<Action<Form>> dialogHandlers = new Queue<Action<Form>>();

        static Ui()
        {
            Thread thread = new Thread(delegate () { foreach (Action a in work.GetConsumingEnumerable()) a(); });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void Run(Action body)
        {
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(delegate ()
                {
                    try { body(); } catch (Exception e) { error = e; }
                    finally
                    {
                        dialogHandlers.Clear();
                        // The test's fonts are finalized now, while nothing else uses GDI+
                        // (libgdiplus may free a font twice when it races another thread).
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        done.Set();
                    }
                });
                done.Wait();
            }
            if (error != null)
                throw new Exception(error.Message, error);
        }

        public static void WaitFor(Func<bool> condition, int timeoutMs = 15000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("Condition not met in " + timeoutMs + " ms");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public static void Pump(int ms)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// The next dialog (any form other than the wizard) that opens is handed to handler. Each
        /// handler gets its own timer, since a timer does not tick again while its handler runs
        /// (a handler may open a dialog of its own); handlers are taken in the order given.
        /// </summary>
        public static void OnDialog(Action<Form> handler)
        {
            dialogHandlers.Enqueue(handler);
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                {
                    if (!(f is Flasher) && f.Visible && f.Tag == null && dialogHandlers.Count > 0)
                    {
                        f.Tag = "handled";
                        timer.Dispose();
                        dialogHandlers.Dequeue()(f);
                        return;
                    }
                }
            };
            timer.Start();
        }

        /// <summary>Answers the next message box with the given button.</summary>
        public static void Answer(DialogResult result, List<string> texts = null)
        {
            OnDialog(delegate (Form f)
            {
                // Mono's message box draws its text itself rather than in a control.
                FieldInfo message = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                if (texts != null) texts.Add(f.Text + " " + (message != null ? message.GetValue(f) : AllText(f)));
                f.DialogResult = result;
            });
        }

        /// <summary>Picks path in the next file dialog that opens.</summary>
        public static void ChooseFile(FileDialog dialog, string path)
        {
            OnDialog(delegate (Form f)
            {
                Field<ComboBox>(dialog, "fileNameComboBox").Text = path;
                Field<Button>(dialog, "openSaveButton").PerformClick();
            });
        }

        /// <summary>Starts the wizard on the Connect device page, its device found.</summary>
        public static Flasher AtConnectDevice()
        {
            Flasher wizard = new Flasher();
            wizard.Show();
            wizard.ActivatePage(WizardPageName.ConnectDevice);
            WaitFor(() => wizard.NextEnabled);
            return wizard;
        }

        /// <summary>Asks the server for the device's firmware: Connect device's Next.</summary>
        public static Flasher AtSummary()
        {
            Flasher wizard = AtConnectDevice();
            Click(wizard, "nextButton");
            Assert.True(wizard.IsActivePage(WizardPageName.TypicalSummary));
            return wizard;
        }

        public static string AllText(Control c)
        {
            StringBuilder sb = new StringBuilder(c.Text);
            foreach (Control child in c.Controls) sb.Append(' ').Append(AllText(child));
            return sb.ToString();
        }

        public static T Field<T>(object owner, string name)
        {
            for (Type t = owner.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null) return (T)f.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        public static WizardPage Page(Flasher wizard, WizardPageName name)
        {
            return Field<Dictionary<WizardPageName, WizardPage>>(wizard, "wizardPages")[name];
        }

        public static void Click(Flasher wizard, string button)
        {
            Field<Button>(wizard, button).PerformClick();
        }
    }
}
