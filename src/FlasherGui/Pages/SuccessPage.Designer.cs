namespace FlasherGui.Pages
{
    partial class SuccessPage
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SuccessPage));
			this.titleLab = new System.Windows.Forms.Label();
			this.stepPanel = new System.Windows.Forms.TableLayoutPanel();
			this.lab1 = new System.Windows.Forms.Label();
			this.lab2 = new System.Windows.Forms.Label();
			this.step1Lab = new System.Windows.Forms.Label();
			this.step2Lab = new System.Windows.Forms.Label();
			this.clickNextPanel = new System.Windows.Forms.FlowLayoutPanel();
			this.clickLab = new System.Windows.Forms.Label();
			this.nextLab = new System.Windows.Forms.Label();
			this.stepPanel.SuspendLayout();
			this.clickNextPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// titleLab
			// 
			resources.ApplyResources(this.titleLab, "titleLab");
			this.titleLab.Name = "titleLab";
			// 
			// stepPanel
			// 
			resources.ApplyResources(this.stepPanel, "stepPanel");
			this.stepPanel.Controls.Add(this.lab1, 0, 0);
			this.stepPanel.Controls.Add(this.lab2, 0, 1);
			this.stepPanel.Controls.Add(this.step1Lab, 1, 0);
			this.stepPanel.Controls.Add(this.step2Lab, 1, 1);
			this.stepPanel.MaximumSize = new System.Drawing.Size(548, 100);
			this.stepPanel.Name = "stepPanel";
			// 
			// lab1
			// 
			resources.ApplyResources(this.lab1, "lab1");
			this.lab1.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lab1.Name = "lab1";
			// 
			// lab2
			// 
			resources.ApplyResources(this.lab2, "lab2");
			this.lab2.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lab2.Name = "lab2";
			// 
			// step1Lab
			// 
			resources.ApplyResources(this.step1Lab, "step1Lab");
			this.step1Lab.Name = "step1Lab";
			// 
			// step2Lab
			// 
			resources.ApplyResources(this.step2Lab, "step2Lab");
			this.step2Lab.Name = "step2Lab";
			// 
			// clickNextPanel
			// 
			resources.ApplyResources(this.clickNextPanel, "clickNextPanel");
			this.clickNextPanel.Controls.Add(this.clickLab);
			this.clickNextPanel.Controls.Add(this.nextLab);
			this.clickNextPanel.Name = "clickNextPanel";
			// 
			// clickLab
			// 
			resources.ApplyResources(this.clickLab, "clickLab");
			this.clickLab.Name = "clickLab";
			// 
			// nextLab
			// 
			resources.ApplyResources(this.nextLab, "nextLab");
			this.nextLab.Name = "nextLab";
			// 
			// SuccessPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.titleLab);
			this.Controls.Add(this.stepPanel);
			this.Controls.Add(this.clickNextPanel);
			this.Name = "SuccessPage";
			this.stepPanel.ResumeLayout(false);
			this.stepPanel.PerformLayout();
			this.clickNextPanel.ResumeLayout(false);
			this.clickNextPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}



		#endregion

		private System.Windows.Forms.Label titleLab;
		private System.Windows.Forms.TableLayoutPanel stepPanel;
		private System.Windows.Forms.Label lab1;
		private System.Windows.Forms.Label lab2;
		private System.Windows.Forms.Label step1Lab;
		private System.Windows.Forms.Label step2Lab;
		private System.Windows.Forms.FlowLayoutPanel clickNextPanel;
		private System.Windows.Forms.Label clickLab;
		private System.Windows.Forms.Label nextLab;

    }
}
