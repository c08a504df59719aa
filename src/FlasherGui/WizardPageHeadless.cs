using System.ComponentModel;
using System.Drawing;

namespace FlasherGui
{
	public partial class WizardPageHeadless : WizardPage
	{
		/// <summary>
		/// Passes false to WizardPage's constructor, so every page derived from this class, such as
		/// SplashPage, shares that setting.
		/// </summary>
		public WizardPageHeadless() : base(false)
		{
			InitializeComponent();
		}

		#region VS-generated stuff

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			// InitializeComponent here never creates a container, so components can still be null.
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
            this.SuspendLayout();
            // 
            // WizardPageHeadless
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.DoubleBuffered = true;
            this.Name = "WizardPageHeadless";
            this.Size = new System.Drawing.Size(600, 323);
            this.ResumeLayout(false);

        }

		#endregion

		#endregion
	}
}
