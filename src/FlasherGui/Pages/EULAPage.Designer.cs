namespace FlasherGui.Pages
{
    partial class EULAPage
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EULAPage));
			this.EULABox = new System.Windows.Forms.RichTextBox();
			this.acceptOpt = new System.Windows.Forms.RadioButton();
			this.dontAcceptOpt = new System.Windows.Forms.RadioButton();
			this.SuspendLayout();
			// 
			// EULABox
			// 
			resources.ApplyResources(this.EULABox, "EULABox");
			this.EULABox.BackColor = System.Drawing.Color.White;
			this.EULABox.DetectUrls = false;
			this.EULABox.Name = "EULABox";
			this.EULABox.ReadOnly = true;
			// 
			// acceptOpt
			// 
			resources.ApplyResources(this.acceptOpt, "acceptOpt");
			this.acceptOpt.Name = "acceptOpt";
			this.acceptOpt.UseVisualStyleBackColor = true;
			this.acceptOpt.CheckedChanged += new System.EventHandler(this.acceptOpt_CheckedChanged);
			// 
			// dontAcceptOpt
			// 
			resources.ApplyResources(this.dontAcceptOpt, "dontAcceptOpt");
			this.dontAcceptOpt.Checked = true;
			this.dontAcceptOpt.Name = "dontAcceptOpt";
			this.dontAcceptOpt.TabStop = true;
			this.dontAcceptOpt.UseVisualStyleBackColor = true;
			this.dontAcceptOpt.CheckedChanged += new System.EventHandler(this.dontAcceptOpt_CheckedChanged);
			// 
			// EULAPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.dontAcceptOpt);
			this.Controls.Add(this.acceptOpt);
			this.Controls.Add(this.EULABox);
			this.Name = "EULAPage";
			this.ResumeLayout(false);
			this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.RichTextBox EULABox;
        private System.Windows.Forms.RadioButton acceptOpt;
		private System.Windows.Forms.RadioButton dontAcceptOpt;
    }
}
