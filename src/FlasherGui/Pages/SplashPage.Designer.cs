namespace FlasherGui.Pages
{
	partial class SplashPage
	{
		private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label welcomeLab;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SplashPage));
            this.label1 = new System.Windows.Forms.Label();
            this.welcomeLab = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // welcomeLab
            // 
            resources.ApplyResources(this.welcomeLab, "welcomeLab");
            this.welcomeLab.Name = "welcomeLab";
            // 
            // SplashPage
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.welcomeLab);
            this.Controls.Add(this.label1);
            this.Name = "SplashPage";
            this.ResumeLayout(false);

		}

        #endregion
	}
}
