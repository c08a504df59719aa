using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace FlasherGui
{
	partial class ProxyForm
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProxyForm));
			this.defaultBtn = new System.Windows.Forms.RadioButton();
			this.directBtn = new System.Windows.Forms.RadioButton();
			this.OKBtn = new System.Windows.Forms.Button();
			this.cancelBtn = new System.Windows.Forms.Button();
			this.proxyFrame = new System.Windows.Forms.GroupBox();
			this.portBox = new System.Windows.Forms.TextBox();
			this.hostBox = new System.Windows.Forms.TextBox();
			this.PortLab = new System.Windows.Forms.Label();
			this.URLLab = new System.Windows.Forms.Label();
			this.customBtn = new System.Windows.Forms.RadioButton();
			this.proxyFrame.SuspendLayout();
			this.SuspendLayout();
			// 
			// defaultBtn
			// 
			this.defaultBtn.AccessibleDescription = null;
			this.defaultBtn.AccessibleName = null;
			resources.ApplyResources(this.defaultBtn, "defaultBtn");
			this.defaultBtn.BackgroundImage = null;
			this.defaultBtn.Checked = true;
			this.defaultBtn.Font = null;
			this.defaultBtn.Name = "defaultBtn";
			this.defaultBtn.TabStop = true;
			this.defaultBtn.UseVisualStyleBackColor = true;
			// 
			// directBtn
			// 
			this.directBtn.AccessibleDescription = null;
			this.directBtn.AccessibleName = null;
			resources.ApplyResources(this.directBtn, "directBtn");
			this.directBtn.BackgroundImage = null;
			this.directBtn.Font = null;
			this.directBtn.Name = "directBtn";
			this.directBtn.UseVisualStyleBackColor = true;
			// 
			// OKBtn
			// 
			this.OKBtn.AccessibleDescription = null;
			this.OKBtn.AccessibleName = null;
			resources.ApplyResources(this.OKBtn, "OKBtn");
			this.OKBtn.BackgroundImage = null;
			this.OKBtn.Font = null;
			this.OKBtn.Name = "OKBtn";
			this.OKBtn.UseVisualStyleBackColor = true;
			this.OKBtn.Click += new System.EventHandler(this.OKBtn_Click);
			// 
			// cancelBtn
			// 
			this.cancelBtn.AccessibleDescription = null;
			this.cancelBtn.AccessibleName = null;
			resources.ApplyResources(this.cancelBtn, "cancelBtn");
			this.cancelBtn.BackgroundImage = null;
			this.cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelBtn.Font = null;
			this.cancelBtn.Name = "cancelBtn";
			this.cancelBtn.UseVisualStyleBackColor = true;
			this.cancelBtn.Click += new System.EventHandler(this.cancelBtn_Click);
			// 
			// proxyFrame
			// 
			this.proxyFrame.AccessibleDescription = null;
			this.proxyFrame.AccessibleName = null;
			resources.ApplyResources(this.proxyFrame, "proxyFrame");
			this.proxyFrame.BackgroundImage = null;
			this.proxyFrame.Controls.Add(this.portBox);
			this.proxyFrame.Controls.Add(this.hostBox);
			this.proxyFrame.Controls.Add(this.PortLab);
			this.proxyFrame.Controls.Add(this.URLLab);
			this.proxyFrame.Font = null;
			this.proxyFrame.Name = "proxyFrame";
			this.proxyFrame.TabStop = false;
			// 
			// portBox
			// 
			this.portBox.AccessibleDescription = null;
			this.portBox.AccessibleName = null;
			resources.ApplyResources(this.portBox, "portBox");
			this.portBox.BackgroundImage = null;
			this.portBox.Font = null;
			this.portBox.Name = "portBox";
			// 
			// hostBox
			// 
			this.hostBox.AccessibleDescription = null;
			this.hostBox.AccessibleName = null;
			resources.ApplyResources(this.hostBox, "hostBox");
			this.hostBox.BackgroundImage = null;
			this.hostBox.Font = null;
			this.hostBox.Name = "hostBox";
			// 
			// PortLab
			// 
			this.PortLab.AccessibleDescription = null;
			this.PortLab.AccessibleName = null;
			resources.ApplyResources(this.PortLab, "PortLab");
			this.PortLab.Name = "PortLab";
			// 
			// URLLab
			// 
			this.URLLab.AccessibleDescription = null;
			this.URLLab.AccessibleName = null;
			resources.ApplyResources(this.URLLab, "URLLab");
			this.URLLab.Name = "URLLab";
			// 
			// customBtn
			// 
			this.customBtn.AccessibleDescription = null;
			this.customBtn.AccessibleName = null;
			resources.ApplyResources(this.customBtn, "customBtn");
			this.customBtn.BackgroundImage = null;
			this.customBtn.Font = null;
			this.customBtn.Name = "customBtn";
			this.customBtn.TabStop = true;
			this.customBtn.UseVisualStyleBackColor = true;
			this.customBtn.CheckedChanged += new System.EventHandler(this.customBtn_CheckedChanged);
			// 
			// ProxyForm
			// 
			this.AcceptButton = this.OKBtn;
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackgroundImage = null;
			this.CancelButton = this.cancelBtn;
			this.Controls.Add(this.customBtn);
			this.Controls.Add(this.cancelBtn);
			this.Controls.Add(this.OKBtn);
			this.Controls.Add(this.proxyFrame);
			this.Controls.Add(this.directBtn);
			this.Controls.Add(this.defaultBtn);
			this.DoubleBuffered = true;
			this.Font = null;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = null;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ProxyForm";
			this.Shown += new System.EventHandler(this.ProxyForm_Shown);
			this.proxyFrame.ResumeLayout(false);
			this.proxyFrame.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private RadioButton defaultBtn;
		private RadioButton directBtn;
		private Button OKBtn;
		private Button cancelBtn;
		private GroupBox proxyFrame;
		private TextBox portBox;
		private TextBox hostBox;
		private Label PortLab;
		private Label URLLab;
		private RadioButton customBtn;
	}
}
