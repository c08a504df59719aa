namespace FlasherGui.Pages
{
	partial class FailurePage
	{
		/// <summary>
		/// Variável de designer necessária.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Limpar os recursos que estão sendo usados.
		/// </summary>
		/// <param name="disposing">TRUE se for necessário descartar os recursos gerenciados; caso contrário, FALSE.</param>
		protected override void Dispose(bool disposing)
		{
			if ((disposing == true) && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Código gerado pelo Windows Form Designer

		/// <summary>
		/// Método necessário para suporte ao Designer - não modifique 
		/// o conteúdo deste método com o editor de código.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FailurePage));
            this.stepTable = new System.Windows.Forms.TableLayoutPanel();
            this.clickNextPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.clickLab = new System.Windows.Forms.Label();
            this.nextLab = new System.Windows.Forms.Label();
            this.stepLab = new System.Windows.Forms.Label();
            this.errorLab = new System.Windows.Forms.Label();
            this.descLab = new System.Windows.Forms.Label();
            this.descLab2 = new System.Windows.Forms.Label();
            this.clickNextPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // stepTable
            // 
            resources.ApplyResources(this.stepTable, "stepTable");
            this.stepTable.Name = "stepTable";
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
            // stepLab
            // 
            resources.ApplyResources(this.stepLab, "stepLab");
            this.stepLab.Name = "stepLab";
            // 
            // errorLab
            // 
            resources.ApplyResources(this.errorLab, "errorLab");
            this.errorLab.Name = "errorLab";
            // 
            // descLab
            // 
            resources.ApplyResources(this.descLab, "descLab");
            this.descLab.Name = "descLab";
            // 
            // descLab2
            // 
            resources.ApplyResources(this.descLab2, "descLab2");
            this.descLab2.Name = "descLab2";
            // 
            // FailurePage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.stepLab);
            this.Controls.Add(this.descLab2);
            this.Controls.Add(this.descLab);
            this.Controls.Add(this.stepTable);
            this.Controls.Add(this.clickNextPanel);
            this.Controls.Add(this.errorLab);
            this.Name = "FailurePage";
            this.clickNextPanel.ResumeLayout(false);
            this.clickNextPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

		#endregion

		private System.Windows.Forms.TableLayoutPanel stepTable;
		private System.Windows.Forms.FlowLayoutPanel clickNextPanel;
		private System.Windows.Forms.Label clickLab;
		private System.Windows.Forms.Label nextLab;
        private System.Windows.Forms.Label stepLab;
		private System.Windows.Forms.Label errorLab;
		private System.Windows.Forms.Label descLab;
		private System.Windows.Forms.Label descLab2;
	}
}
