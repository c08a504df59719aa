/*
 * Ends the wizard: the page is flagged as Finish, only Next is enabled, and each activation
 * formats the title label text with a fixed device name.
 */
using System.Windows.Forms;

namespace FlasherGui.Pages
{
    public partial class SuccessPage : WizardPage
    {
        public SuccessPage()
        {
            InitializeComponent();

            Finish = true;

            BackEnabled = false;
            NextEnabled = true;
            CancelEnabled = false;

			Title = SuccessPageStrings.title;
        }

        protected override void OnPageActivated()
        {
	        titleLab.Text = string.Format(titleLab.Text,
		        "Nokia Internet Tablet");
        }
    }
}
