/*
 * Offers two ways on: retry the data file download or use a local file. A proxy button opens a
 * proxy dialog bound to the wizard.
 */
using System;
using log4net;

namespace FlasherGui.Pages
{
	public partial class ManualPage : FileSelectPage
	{
		public ManualPage (): base()
		{
			InitializeComponent();

			Title = ManualPageStrings.title;
            BackEnabled = true;
            NextEnabled = true;
		}

		protected override void OnPageActivated() {
            BackEnabled = true;
			// A retry may always proceed, but the local option needs the chosen file to exist.
			NextEnabled = reconnectOpt.Checked || LocalFileExists();
		}

		protected override void OnBackClicked() {
			Wizard.ActivatePage(WizardPageName.ConnectDevice);
		}

		protected override void OnNextClicked () {
			if (reconnectOpt.Checked) {
				// Back and Next are switched off before the download starts.
				BackEnabled = false;
				NextEnabled = false;
				Wizard.DataFileUtils.DataFileDownloadStart(false);
			} else {
				AcceptLocalFile();
			}
		}

		protected override void OnSelectLocalFile() {
			// Picking a file selects the local option, whose handler then re-checks that the file
			// exists.
			localOpt.Checked = true;
		}

		private void reconnectOpt_CheckedChanged(object sender, EventArgs e) {
			if (reconnectOpt.Checked) {
				Wizard.NextEnabled = true;
			}
		}

		private void localOpt_CheckedChanged(object sender, EventArgs e) {
			if (localOpt.Checked) {
				Wizard.NextEnabled = LocalFileExists();
			}
		}

		private void proxyBtn_Click(object sender, EventArgs e) {
			using (var proxyForm = new ProxyForm(Wizard)) {
				proxyForm.ShowDialog(this);
			}
		}
	}
}
