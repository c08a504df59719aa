/*
 * Dialog for the wizard's proxy settings. When shown, it checks the radio button for the saved
 * mode and, for Custom, fills in host and port. OK saves Auto, Disable, or Custom with a checked
 * host and port, and sets DialogResult only once the save is done. Cancel just hides the form.
 */
using System;
using System.Windows.Forms;

namespace FlasherGui
{
	public partial class ProxyForm : Form
	{
		private Flasher wizard;

		public ProxyForm(Flasher wizard)
		{
			this.wizard = wizard;
			this.InitializeComponent();
		}

		private void cancelBtn_Click(object sender, EventArgs e)
		{
			this.Hide();
		}

		private void ProxyForm_Shown(object sender, EventArgs e)
		{
			// Any mode not listed here leaves the designer default, defaultBtn, checked.
			switch (wizard.Config.ProxyState)
			{
				case Config.ProxyMode.Auto:
					defaultBtn.Checked = true;
					break;
				case Config.ProxyMode.Disable:
					directBtn.Checked = true;
					break;
				case Config.ProxyMode.Custom:
					customBtn.Checked = true;
					hostBox.Text = wizard.Config.ProxyHost;
					portBox.Text = wizard.Config.ProxyPort.ToString();
					break;
			}
		}

		private void OKBtn_Click(object sender, EventArgs e)
		{
			if (defaultBtn.Checked)
			{
				wizard.Config.SaveProxy(Config.ProxyMode.Auto);
			}
			else if (directBtn.Checked)
			{
				wizard.Config.SaveProxy(Config.ProxyMode.Disable);
			}
			else
			{
				int port = 0;

				try
				{
					port = Int32.Parse(portBox.Text);

					// Only 1 to 65535 is accepted. A port such as 0 or 70000 is thrown as
					// FormatException so it gets the port error message.
					if (port <= 0 || port > ushort.MaxValue)
						throw new FormatException();

					if (!Uri.IsWellFormedUriString(hostBox.Text + ":" + portBox.Text, UriKind.Absolute) && !Uri.IsWellFormedUriString("http://" + hostBox.Text + ":" + portBox.Text, UriKind.Absolute))
						throw new UriFormatException("Host");
				}
				catch (UriFormatException)
				{
					MessageBox.Show(FlasherGui.ProxyFormStrings.invalidProxyURL + hostBox.Text, FlasherGui.ProxyFormStrings.error, MessageBoxButtons.OK, MessageBoxIcon.Error);
					// Returning without a dialog result keeps the dialog open so the entry
					// can be corrected.
					return;
				}
				catch (FormatException)
				{
					MessageBox.Show(FlasherGui.ProxyFormStrings.invalidProxyPort + portBox.Text, FlasherGui.ProxyFormStrings.error, MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
				wizard.Config.SaveProxy(Config.ProxyMode.Custom, hostBox.Text, port);
			}
			this.DialogResult = DialogResult.OK;
		}

		private void customBtn_CheckedChanged(object sender, EventArgs e)
		{
			// Host and port can only be edited while Custom is selected.
			proxyFrame.Enabled = customBtn.Checked;
		}
	}
}
