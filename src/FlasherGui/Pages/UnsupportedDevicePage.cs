/*
 * Lets the user go on only with a local file: Next is enabled when that file exists and accepts
 * it, and Back returns to the connect device page.
 */
using log4net;

namespace FlasherGui.Pages
{
	public partial class UnsupportedDevicePage : FileSelectPage
	{
		public UnsupportedDevicePage ()
		{
			InitializeComponent();

			Title = UnsupportedDevicePageStrings.title;
			BackEnabled = true;
		}

		protected override void OnPageActivated() {
			NextEnabled = LocalFileExists();
		}

		protected override void OnBackClicked() {
			Wizard.ActivatePage(WizardPageName.ConnectDevice);
		}

		protected override void OnNextClicked() {
			AcceptLocalFile();
		}
	}
}
