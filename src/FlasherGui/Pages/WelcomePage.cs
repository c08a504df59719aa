using System.ComponentModel;
using System.Windows.Forms;

namespace FlasherGui.Pages
{
    /// <summary>
    /// Page between Splash and the update check: a short welcome text. Back is off; Next goes to
    /// the Update page.
    /// </summary>
    public class WelcomePage : WizardPage
    {
        private Label welcomeLab;

        public WelcomePage(Flasher wizard)
        {
            InitializeComponent();
            BackEnabled = false;
            NextEnabled = true;
        }

        protected override void OnNextClicked()
        {
            Wizard.ActivatePage(WizardPageName.Update);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(WelcomePage));
            this.welcomeLab = new Label();
            this.SuspendLayout();
            resources.ApplyResources(this.welcomeLab, "welcomeLab");
            this.welcomeLab.Name = "welcomeLab";
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.welcomeLab);
            this.Name = "WelcomePage";
            this.Title = resources.GetString("title");
            this.ResumeLayout(false);
        }
    }
}
