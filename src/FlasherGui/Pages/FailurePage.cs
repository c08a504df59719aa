using System;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using log4net;

using FlasherGui.FlasherLibrary;

namespace FlasherGui.Pages
{
	/// <summary>
	/// Representa uma página do assistente na qual exibe-se informações
	/// de exceção.
	/// </summary>
	public partial class FailurePage : WizardPage
	{
		private static ILog log = LogManager.GetLogger(typeof(FailurePage));


		private FlasherLibErrorRule currentError = null;
		private WizardPageName precedingPage;

		/// <summary>
		/// Inicializa nova instância da classe FailurePage
		/// </summary>
		public FailurePage()
		{
			InitializeComponent();

			// These defaults match the fatal layout that ShowError applies when AllowReturn is
			// false.
			this.Finish = true;
			this.BackEnabled = false;
			this.NextEnabled = true;
            this.Title = FailurePageStrings.title;

			this.precedingPage = WizardPageName.None;
		}


		/// <summary>
		/// Obtém a página antecedente do mal sucesso
		/// </summary>
		public WizardPageName PrecedingPage
		{
			get { return precedingPage; }
		}

		protected override void OnBackClicked()
		{
			// Relies on ShowError having set currentError before the button is shown.
			currentError.OnBackButtonClicked(this);
		}

		protected override void OnNextClicked()
		{
			currentError.OnNextButtonClicked(this);
		}

		private void ShowError(FlasherLibErrorRule error, params object[] args)
		{
			if (error == null)
				throw new ArgumentNullException("error");

			ResourceManager rmg = new ResourceManager("FlasherGui.FlasherStrings",
				typeof(Flasher).Assembly);
            // A code with no name resource falls back to UNKNOWN, so every lookup below uses
            // UNKNOWN's keys instead.
            if (rmg.GetString("errName_" + error.Code) == null)
			{
				error = FlasherLibErrorRule.GetError(FlasherLibErrorCode.UnknownError);
			}

			// configura com os campos dependendo se é erro fatal ou não
			if (error.AllowReturn)
			{
                this.Title = FailurePageStrings.title_nonFatal;
				this.BackEnabled = true;
				this.NextEnabled = error.HasNextButtonAction();
				this.Finish = false;				
			}
			else
			{
                this.Title = FailurePageStrings.title;
				this.BackEnabled = false;
				this.NextEnabled = true;
				this.Finish = true;
			}

			this.currentError = error;
			// Skipping Failure keeps the page before the first error when errors follow one
			// another, so Back still returns to real work.
			if (this.Wizard.LastPage != WizardPageName.Failure)
				this.precedingPage = this.Wizard.LastPage;
			this.Wizard.ActivatePage(this.PageName);


			// exibe o erro do recurso e usa o exception.Args como parâmetros
			// do recurso
            this.errorLab.Text = rmg.GetString("errName_" + error.Code);
			// Only formatted when arguments exist; without them the description is shown exactly
			// as stored.
			if (args != null && args.Length > 0)
                this.descLab.Text = String.Format(rmg.GetString("errDesc_" + error.Code), args);
			else
                this.descLab.Text = rmg.GetString("errDesc_" + error.Code);

            string secondDescription = rmg.GetString("errDesc2_" + error.Code);
            if (secondDescription != null)
            {
                this.descLab2.Text = String.Format(secondDescription);
                this.descLab2.Visible = true;
            }
            else
            {
                this.descLab2.Text = "";
                this.descLab2.Visible = false;
            }


			// exibe a tabela da correção com os textos e numeração correspondente
			if (error.RowTexts.Length == 0)
			{
				// No steps hides both step controls.
				this.stepLab.Visible = false;
				this.stepTable.Visible = false;
			}
			else if (error.RowTexts.Length == 1)
			{
				// A single step is shown as plain text without a number.
				this.stepLab.Visible = true;
				this.stepLab.Text = rmg.GetString(error.RowTexts[0]);
				this.stepTable.Visible = false;
			}
			else
			{
				// reconstrói a stepTable com os RowTexts
				this.stepLab.Visible = false;
				this.stepTable.SuspendLayout();
				this.stepTable.Visible = true;

				this.stepTable.RowCount = error.RowTexts.Length;
				// The rows of an earlier error are removed, since this page is reused: disposing
				// each label takes it out of the table, and its row's font goes with it.
				while (this.stepTable.Controls.Count > 0)
				{
					Control oldLab = this.stepTable.Controls[0];
					oldLab.Dispose();
					oldLab.Font.Dispose();
				}
				int i = 0;
				foreach (string key in error.RowTexts)
				{
					string stepValue = rmg.GetString(key);

					// cria o label da coluna 1
					Label numLab = new Label();
					numLab.Font = new Font("Tahoma", 10f);
					// Numbering starts at one, so the first step shows "1.".
					numLab.Text = (i + 1).ToString() + ".";
					numLab.AutoSize = true;

					// cria o label da coluna 2
					Label textLab = new Label();
					textLab.Font = numLab.Font;
					textLab.Text = stepValue;
					textLab.AutoSize = true;
					// Wraps within the table, beside the number column.
					textLab.MaximumSize = new Size(this.stepTable.Width - 40, 0);
					


					// adiciona as colunas na tabela
					this.stepTable.Controls.Add(numLab, 0, i);
					this.stepTable.Controls.Add(textLab, 1, i);

					i++;
				}
				this.stepTable.ResumeLayout();
			}


			// verifica se é um erro fatal ou erro recuperável
			if (error.AllowReturn)
			{
				// Recoverable errors can be cancelled and need no prompt; fatal ones show the
				// prompt and only finish.
				this.CancelEnabled = true;
				clickNextPanel.Visible = false;
			}
			else
			{
				this.CancelEnabled = false;
				clickNextPanel.Visible = true;
			}
		}

		/// <summary>
		/// Exibe um erro de exceção ocorrido na página.
		/// </summary>
		public void ShowError(IFlasherLibException exception)
		{
			if (exception == null)
				throw new ArgumentNullException("exception");

			log.Info("Display error " + exception.Code);

			if (FlasherLibErrorRule.ContainsError(exception.Code))
			{
				ShowError(FlasherLibErrorRule.GetError(exception.Code), exception.Args);
			}
			else
			{
				// Unregistered codes show UNKNOWN without arguments.
				ShowError(FlasherLibErrorRule.GetError(FlasherLibErrorCode.UnknownError), null);
			}
		}
	}
}
