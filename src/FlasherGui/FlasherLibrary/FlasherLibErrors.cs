/*
 * Maps flasher-library error codes to rules used by the failure page: whether the user may return,
 * which step texts to show, and what the back and next buttons do. The static constructor fills
 * one shared table once, and callers look rules up through ContainsError or GetError. Codes
 * missing from the table, such as TooManyFailures, have no rule. The exception classes below carry
 * a code plus optional arguments, such as a device name or disk sizes.
 */
using System.Collections.Generic;
using FlasherGui.Pages;
using log4net;
using System.Windows.Forms;

namespace FlasherGui.FlasherLibrary
{
	/// <summary>
	/// One rule per error code; instances are created only by the static constructor, since the
	/// instance constructor is private.
	/// </summary>
	internal class FlasherLibErrorRule
	{
		/// <summary>
		/// Button handlers receive the failure page so they can reach its wizard and preceding
		/// page.
		/// </summary>
		private delegate void ControlButtonAction(FailurePage failurePage);
		/// <summary>
		/// Keyed by code; Dictionary.Add throws on a duplicate key, so each code can be registered
		/// only once.
		/// </summary>
		private static Dictionary<FlasherLibErrorCode, FlasherLibErrorRule> flasherLibErrors = new Dictionary<FlasherLibErrorCode, FlasherLibErrorRule>(10);
		private static ILog log = LogManager.GetLogger(typeof(FlasherLibErrorRule));
		private bool allowReturn;
		private ControlButtonAction backButtonAction;
		private FlasherLibErrorCode code;
		private ControlButtonAction nextButtonAction;
		private string[] rowTexts;

		/// <summary>
		/// Next action for a clock error: retries the server download without a new session id, so
		/// success moves on to the summary page.
		/// </summary>
		private static void Action_Authenticate(FailurePage failurePage)
		{
			failurePage.Wizard.DataFileUtils.DataFileDownloadStart(false);
		}

		/// <summary>
		/// Returns to the page shown before the failure page.
		/// </summary>
		private static void Action_GoBack(FailurePage failurePage)
		{
			failurePage.Wizard.ActivatePage(failurePage.PrecedingPage);
		}

		private static void Action_Resume(FailurePage failurePage)
		{
			failurePage.Wizard.ActivateLastPage();
		}

		/// <summary>
		/// Short form: the back button resumes the last page and there is no next action, so
		/// HasNextButtonAction is false for these rules.
		/// </summary>
		private static void AddError(FlasherLibErrorCode code, bool allowReturn, params string[] rowTexts)
		{
			AddError(code, allowReturn, Action_Resume, null, rowTexts);
		}

		private static void AddError(FlasherLibErrorCode code, bool allowReturn, ControlButtonAction backButtonAction, ControlButtonAction nextButtonAction, params string[] rowTexts)
		{
			flasherLibErrors.Add(code, new FlasherLibErrorRule(code, allowReturn, backButtonAction, nextButtonAction, rowTexts));
		}

		public static bool ContainsError(FlasherLibErrorCode code)
		{
			return flasherLibErrors.ContainsKey(code);
		}

		/// <summary>
		/// Returns null instead of throwing for an unregistered code and logs that code, so callers
		/// must check for null or call ContainsError first.
		/// </summary>
		public static FlasherLibErrorRule GetError(FlasherLibErrorCode code)
		{
			FlasherLibErrorRule rule;
			try
			{
				rule = flasherLibErrors[code];
			}
			catch (KeyNotFoundException exception)
			{
				log.Error("Unknown error code '" + code + "'", exception);
				rule = null;
			}
			return rule;
		}

		/// <summary>
		/// Runs once before the class is first used, so the table is complete before any lookup.
		/// </summary>
		static FlasherLibErrorRule()
		{
			AddError(FlasherLibErrorCode.UnknownError, false, new string[] { "errStep_RunAgain" });
			AddError(FlasherLibErrorCode.InvalidPackage, true, new string[] { "errStep_SelectAnotherFile" });
			AddError(FlasherLibErrorCode.FileError, true, new string[] { "errStep_CheckRights", "errStep_SelectFileAgain" });
			AddError(FlasherLibErrorCode.SoftwareUpdateFailed, false, new string[] { "errStep_CheckCable", "errStep_RunAgain" });
			AddError(FlasherLibErrorCode.WriteFailed, false, new string[] { "errStep_CheckCable", "errStep_RunAgain" });
			AddError(FlasherLibErrorCode.ClockMaladjusted, true, Action_Resume, Action_Authenticate, new string[] { "errStep_SetTime", "errStep_TryAgain" });
			// Out of disk space is the only rule whose back button returns to the preceding page;
			// its next button resumes the last page.
			AddError(FlasherLibErrorCode.OutOfDiskSpace, true, Action_GoBack, Action_Resume, new string[] { "errStep_FreeSpace", "errStep_StartAgain" });
			AddError(FlasherLibErrorCode.UnsupportedPackage, true, new string[] { "errStep_SelectAnotherFile" });
			AddError(FlasherLibErrorCode.UnsupportedVariant, true, new string[] { "errStep_SelectAnotherFile" });
		}

		private FlasherLibErrorRule(FlasherLibErrorCode code, bool allowReturn, ControlButtonAction backButtonAction, ControlButtonAction nextButtonAction, params string[] rowTexts)
		{
			this.code = code;
			this.allowReturn = allowReturn;
			this.rowTexts = rowTexts;
			this.backButtonAction = backButtonAction;
			this.nextButtonAction = nextButtonAction;
		}

		public bool AllowReturn
		{
			get
			{
				return this.allowReturn;
			}
		}

		public FlasherLibErrorCode Code
		{
			get
			{
				return this.code;
			}
		}

		public string[] RowTexts
		{
			get
			{
				return this.rowTexts;
			}
		}

		public bool HasNextButtonAction()
		{
			return (this.nextButtonAction != null);
		}

		public void OnBackButtonClicked(FailurePage failurePage)
		{
			// Every registered rule sets a back action, including those built through the short
			// AddError.
			this.backButtonAction(failurePage);
		}

		public void OnNextButtonClicked(FailurePage failurePage)
		{
			// The short AddError leaves this action null, so HasNextButtonAction should be checked
			// first.
			this.nextButtonAction(failurePage);
		}
	}

	/// <summary>
	/// Holds a code and optional arguments for the failure page; Args stays null when it is built
	/// from a code alone.
	/// </summary>
	public class FlasherLibException : IFlasherLibException
	{
        private object[] args;
        private FlasherLibErrorCode code;

		public FlasherLibException(FlasherLibErrorCode code)
		{
			this.code = code;
			this.args = null;
		}

        public FlasherLibException(FlasherLibErrorCode code, params object[] args)
        {
			this.code = code;
			this.args = args;
		}

		public object[] Args { get { return this.args; } }
		public FlasherLibErrorCode Code { get { return this.code; } }
	}

	public class FlasherLibException_ClockMaladjusted : FlasherLibException
	{
		public FlasherLibException_ClockMaladjusted()
            : base(FlasherLibErrorCode.ClockMaladjusted)
        {
        }
	}

    public class FlasherLibException_FileError : FlasherLibException
    {
        public FlasherLibException_FileError()
            : base(FlasherLibErrorCode.FileError)
        {
        }
    }

    public class FlasherLibException_InvalidPackage : FlasherLibException
    {
        public FlasherLibException_InvalidPackage(string deviceName)
            : base(FlasherLibErrorCode.InvalidPackage, deviceName)
        {
        }
    }

    public class FlasherLibException_UnsupportedVariant : FlasherLibException
    {
        public FlasherLibException_UnsupportedVariant(string deviceName)
            : base(FlasherLibErrorCode.UnsupportedVariant, deviceName)
        {
        }
    }


    public class FlasherLibException_UnsupportedPackage : FlasherLibException
    {
        public FlasherLibException_UnsupportedPackage(string deviceName)
            : base(FlasherLibErrorCode.UnsupportedPackage, deviceName)
        {
        }
    }

    public class FlasherLibException_OutOfDiskSpace : FlasherLibException
    {
        /// <summary>
        /// The arguments are stored in the order file size, available space, drive name.
        /// </summary>
        public FlasherLibException_OutOfDiskSpace(long fileSize, long availableSpace, string driveName)
            : base(FlasherLibErrorCode.OutOfDiskSpace, fileSize, availableSpace, driveName)
        {
        }
    }

    public class FlasherLibException_TooManyFailures : FlasherLibException
    {
        public FlasherLibException_TooManyFailures()
            : base(FlasherLibErrorCode.TooManyFailures)
        {
        }
    }

    public class FlasherLibException_UnknownError : FlasherLibException
    {
        public FlasherLibException_UnknownError()
            : base(FlasherLibErrorCode.UnknownError)
        {
        }
    }

    public class FlasherLibException_WriteFailed : FlasherLibException
    {
        public FlasherLibException_WriteFailed()
            : base(FlasherLibErrorCode.SoftwareUpdateFailed)
        {
        }
    }
}
