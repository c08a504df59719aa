/*
 * Shows the license text read-only and lets the wizard move on only while the accept option is
 * checked; Back returns to the typical summary page and Next goes to the progress page.
 */
using System;
using System.Windows.Forms;
using log4net;

namespace FlasherGui.Pages
{
    public partial class EULAPage : WizardPage
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(EULAPage));

        public EULAPage(FlasherGui.Flasher wizard) : base()
        {
            InitializeComponent();

			Title = EULAPageStrings.title;
            EULABox.Text = FlasherGui.Properties.Resources.EULA;
        }

        protected override void OnPageActivated()
        {
            Wizard.BackEnabled = true;
			// Decline is checked by default, so Next starts disabled; reading acceptOpt here keeps
			// an earlier acceptance when the page is revisited.
			Wizard.NextEnabled = acceptOpt.Checked;
		}

        protected override void OnBackClicked()
        {
            Wizard.ActivatePage(WizardPageName.TypicalSummary);
        }

        protected override void OnNextClicked()
        {
            Wizard.ActivatePage(WizardPageName.Progress);
        }

        private void acceptOpt_CheckedChanged(object sender, EventArgs e)
        {
            Wizard.NextEnabled = acceptOpt.Checked;
        }

        private void dontAcceptOpt_CheckedChanged(object sender, EventArgs e)
        {
            Wizard.NextEnabled = acceptOpt.Checked;
        }
    }
}
