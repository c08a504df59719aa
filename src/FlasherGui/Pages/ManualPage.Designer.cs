namespace FlasherGui.Pages
{
	partial class ManualPage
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ManualPage));
			this.couldntConnectLab = new System.Windows.Forms.Label();
			this.reconnectOpt = new System.Windows.Forms.RadioButton();
			this.orLab = new System.Windows.Forms.Label();
			this.localOpt = new System.Windows.Forms.RadioButton();
			this.proxyBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// couldntConnectLab
			// 
			resources.ApplyResources(this.couldntConnectLab, "couldntConnectLab");
			this.couldntConnectLab.Name = "couldntConnectLab";
			// 
			// reconnectOpt
			// 
			resources.ApplyResources(this.reconnectOpt, "reconnectOpt");
			this.reconnectOpt.Name = "reconnectOpt";
			this.reconnectOpt.UseVisualStyleBackColor = true;
			this.reconnectOpt.CheckedChanged += new System.EventHandler(this.reconnectOpt_CheckedChanged);
			// 
			// orLab
			// 
			resources.ApplyResources(this.orLab, "orLab");
			this.orLab.Name = "orLab";
			// 
			// localOpt
			// 
			resources.ApplyResources(this.localOpt, "localOpt");
			this.localOpt.Checked = true;
			this.localOpt.Name = "localOpt";
			this.localOpt.TabStop = true;
			this.localOpt.UseVisualStyleBackColor = true;
			this.localOpt.CheckedChanged += new System.EventHandler(this.localOpt_CheckedChanged);
			// 
			// proxyBtn
			// 
			resources.ApplyResources(this.proxyBtn, "proxyBtn");
			this.proxyBtn.BackColor = System.Drawing.SystemColors.Control;
			this.proxyBtn.Name = "proxyBtn";
			this.proxyBtn.UseVisualStyleBackColor = false;
			this.proxyBtn.Click += new System.EventHandler(this.proxyBtn_Click);
			// 
			// ManualPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.proxyBtn);
			this.Controls.Add(this.localOpt);
			this.Controls.Add(this.orLab);
			this.Controls.Add(this.reconnectOpt);
			this.Controls.Add(this.couldntConnectLab);
			this.Name = "ManualPage";
			this.Controls.SetChildIndex(this.couldntConnectLab, 0);
			this.Controls.SetChildIndex(this.reconnectOpt, 0);
			this.Controls.SetChildIndex(this.orLab, 0);
			this.Controls.SetChildIndex(this.localOpt, 0);
			this.Controls.SetChildIndex(this.proxyBtn, 0);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label couldntConnectLab;
		private System.Windows.Forms.RadioButton reconnectOpt;
		private System.Windows.Forms.Label orLab;
		private System.Windows.Forms.RadioButton localOpt;
		private System.Windows.Forms.Button proxyBtn;
	}
}
