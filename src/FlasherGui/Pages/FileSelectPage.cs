/*
 * Lets the user pick a local .bin file through a file dialog, shows its path in a read-only box,
 * and turns Next on only when that path exists. TooManyFailuresPage builds on this: each time it
 * is activated it checks the path again, and on Next it passes the path to the wizard to open as a
 * package.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace FlasherGui.Pages
{
	public partial class FileSelectPage : WizardPage
	{
		public FileSelectPage()
		{
			InitializeComponent();
			openFileDialog.Filter = FlasherStrings.binFiles + " (*.bin)|*.bin";
		}

		protected bool LocalFileExists()
		{
			return File.Exists(localBox.Text);
		}

		protected virtual void OnSelectLocalFile()
		{
		}

		/// <summary>
		/// Next is turned off first, and then the chosen path is handed to the wizard.
		/// </summary>
		protected void AcceptLocalFile()
		{
			Wizard.NextEnabled = false;
			Wizard.OpenPackage(localBox.Text);
		}

		private void localBrowseBtn_Click(object sender, EventArgs e)
		{
			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				this.localBox.Text = openFileDialog.FileName;
				// The hook runs after the box holds the new path, so an override sees it. The base
				// version does nothing.
				OnSelectLocalFile();
				Wizard.NextEnabled = File.Exists(this.localBox.Text);
			}
		}
	}
	
	public partial class TooManyFailuresPage : FileSelectPage
	{
		public TooManyFailuresPage()
		{
			InitializeComponent();
			Title = FailurePageStrings.title_nonFatal;
			BackEnabled = true;
			
			errLab.Text = FlasherStrings.errDesc_TooManyFailures;
		}

		protected override void OnPageActivated()
		{
			NextEnabled = LocalFileExists();
		}

		protected override void OnNextClicked()
		{
			AcceptLocalFile();
		}
	}
}
