using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace FlasherGui.Pages
{
	partial class FileSelectPage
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileSelectPage));
			this.localBrowseBtn = new System.Windows.Forms.Button();
			this.localBox = new System.Windows.Forms.TextBox();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.SuspendLayout();
			// 
			// localBrowseBtn
			// 
			this.localBrowseBtn.BackColor = System.Drawing.SystemColors.Control;
			resources.ApplyResources(this.localBrowseBtn, "localBrowseBtn");
			this.localBrowseBtn.Name = "localBrowseBtn";
			this.localBrowseBtn.UseVisualStyleBackColor = false;
			this.localBrowseBtn.Click += new System.EventHandler(this.localBrowseBtn_Click);
			// 
			// localBox
			// 
			resources.ApplyResources(this.localBox, "localBox");
			this.localBox.Name = "localBox";
			this.localBox.ReadOnly = true;
			// 
			// openFileDialog
			// 
			this.openFileDialog.DefaultExt = "bin";
			resources.ApplyResources(this.openFileDialog, "openFileDialog");
			// 
			// FileSelectPage
			// 
			this.Controls.Add(this.localBrowseBtn);
			this.Controls.Add(this.localBox);
			this.Name = "FileSelectPage";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private Button localBrowseBtn;
		private TextBox localBox;
		private OpenFileDialog openFileDialog;
	}
}
