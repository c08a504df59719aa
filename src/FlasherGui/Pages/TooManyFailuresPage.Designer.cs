using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace FlasherGui.Pages
{
	partial class TooManyFailuresPage
	{
		#region Component Designer generated code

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
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer generated code</summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TooManyFailuresPage));
			this.errLab = new System.Windows.Forms.Label();
			this.manualLab = new System.Windows.Forms.Label();
			this.clickNextPanel = new System.Windows.Forms.FlowLayoutPanel();
			this.clickLab = new System.Windows.Forms.Label();
			this.nextLab = new System.Windows.Forms.Label();
			this.clickNextPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// errLab
			// 
			this.errLab.AccessibleDescription = null;
			this.errLab.AccessibleName = null;
			resources.ApplyResources(this.errLab, "errLab");
			this.errLab.Name = "errLab";
			// 
			// manualLab
			// 
			this.manualLab.AccessibleDescription = null;
			this.manualLab.AccessibleName = null;
			resources.ApplyResources(this.manualLab, "manualLab");
			this.manualLab.Name = "manualLab";
			// 
			// clickNextPanel
			// 
			this.clickNextPanel.AccessibleDescription = null;
			this.clickNextPanel.AccessibleName = null;
			resources.ApplyResources(this.clickNextPanel, "clickNextPanel");
			this.clickNextPanel.BackgroundImage = null;
			this.clickNextPanel.Controls.Add(this.clickLab);
			this.clickNextPanel.Controls.Add(this.nextLab);
			this.clickNextPanel.Font = null;
			this.clickNextPanel.Name = "clickNextPanel";
			// 
			// clickLab
			// 
			this.clickLab.AccessibleDescription = null;
			this.clickLab.AccessibleName = null;
			resources.ApplyResources(this.clickLab, "clickLab");
			this.clickLab.Name = "clickLab";
			// 
			// nextLab
			// 
			this.nextLab.AccessibleDescription = null;
			this.nextLab.AccessibleName = null;
			resources.ApplyResources(this.nextLab, "nextLab");
			this.nextLab.Name = "nextLab";
			// 
			// TooManyFailuresPage
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.Controls.Add(this.clickNextPanel);
			this.Controls.Add(this.manualLab);
			this.Controls.Add(this.errLab);
			this.Font = null;
			this.Name = "TooManyFailuresPage";
			this.Controls.SetChildIndex(this.errLab, 0);
			this.Controls.SetChildIndex(this.manualLab, 0);
			this.Controls.SetChildIndex(this.clickNextPanel, 0);
			this.clickNextPanel.ResumeLayout(false);
			this.clickNextPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private Label errLab;
		private Label manualLab;
		private FlowLayoutPanel clickNextPanel;
		private Label clickLab;
		private Label nextLab;
	}
}
