namespace FlasherGui.Pages
{
	partial class UnsupportedDevicePage
	{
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

		#region Windows Form Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UnsupportedDevicePage));
            this.selectLab = new System.Windows.Forms.Label();
            this.infoLab = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // selectLab
            // 
            resources.ApplyResources(this.selectLab, "selectLab");
            this.selectLab.Name = "selectLab";
            // 
            // infoLab
            // 
            resources.ApplyResources(this.infoLab, "infoLab");
            this.infoLab.Name = "infoLab";
            // 
            // UnsupportedDevicePage
            // 
            this.Controls.Add(this.selectLab);
            this.Controls.Add(this.infoLab);
            this.Name = "UnsupportedDevicePage";
            this.Controls.SetChildIndex(this.infoLab, 0);
            this.Controls.SetChildIndex(this.selectLab, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label selectLab;
		private System.Windows.Forms.Label infoLab;
	}
}
