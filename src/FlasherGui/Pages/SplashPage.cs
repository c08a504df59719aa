/*
 * Page drawn over the start background image; Back is off, Next is always on, and Next leads to
 * the welcome page.
 */
using System.Drawing;
using System.Windows.Forms;
using FlasherGui.Properties;

namespace FlasherGui.Pages
{
	public partial class SplashPage : FlasherGui.WizardPageHeadless
	{
		public SplashPage()
		{
			InitializeComponent();
		}

		protected override void OnPageActivated() {
			Wizard.BackEnabled = false;
			Wizard.NextEnabled = true;
		}

		protected override void OnNextClicked() {
			Wizard.ActivatePage(WizardPageName.Welcome);
		}

		protected override Image Background {
			get { return Resources.start; }
		}

	}
}
