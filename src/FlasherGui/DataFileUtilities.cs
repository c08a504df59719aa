/*
 * Fetches data-file details from the server for the connected device, using its hardware version,
 * revision and software version, and moves the wizard to the summary, error or file-selection page
 * depending on the outcome. DataFileDownloadStart calls the downloader directly and maps the
 * connection code it returns to a page. Session verification instead attaches VerifySessionDone,
 * plus an optional caller handler, to the downloader's completion event. Both paths store the
 * parsed result in the wizard's FiascoInfo, which VerifySessionStart needs to be set beforehand.
 * Failures that are not recognised server errors fall back to DataFileDownloadFailed, which sends
 * the user to manual file selection.
 */
using System;
using System.ComponentModel;
using log4net;
using FlasherGui.ServerLibrary;

namespace FlasherGui {
	public class DataFileUtilities {
		private static ILog log = LogManager.GetLogger(typeof(DataFileUtilities));
		/// <summary>
		/// Shared wizard whose pages, configuration, device library and FiascoInfo the methods here
		/// read or change.
		/// </summary>
		private Flasher wizard;

		public DataFileUtilities(Flasher wizard) {
			this.wizard = wizard;
		}

		#region Data file download

		/// <summary>
		/// Data file download completed handler
		/// </summary>
		private void DataFileDownloaded(object sender, RunWorkerCompletedEventArgs args) {
			log.Info("DataFileDownloaded()");
			// Cancellation, a thrown worker error or an exception returned as the result all end
			// in offline mode; a cancelled run logs nothing but still falls back.
			if (args.Cancelled || (args.Error != null) || args.Result is Exception) {
				if (args.Error != null)
					log.Error("Errors during datafile download", args.Error);
				else if (args.Result is Exception)
					log.Error("Errors during datafile download");
				DataFileDownloadFailed();
				return;
			}
			// Flags are tested in priority order: invalid hardware ID, then clock mismatch, then
			// too many failures. For example, a value with both TimestampMismatch and
			// TooManyFailures set shows only the clock error. A value with none of the three set
			// goes to offline mode.
			if (args.Result is ServerError) {
				ServerError serverErrors = (ServerError)args.Result;
				log.Warn("Server returned errors");
				if ((serverErrors & ServerError.HardwareIDNotValid) == ServerError.HardwareIDNotValid) {
					wizard.ActivatePage(WizardPageName.UnsupportedDevice);
					return;
				}
				if ((serverErrors & ServerError.TimestampMismatch) == ServerError.TimestampMismatch) {
					ShowFlasherLibError(new FlasherLibrary.FlasherLibException_ClockMaladjusted());
					return;
				}
				if ((serverErrors & ServerError.TooManyFailures) == ServerError.TooManyFailures) {
					wizard.ActivatePage(WizardPageName.TooManyFailures);
					return;
				}
				DataFileDownloadFailed();
				return;
			}
			if (!(args.Result is SessionInfo)) {
				log.Error("Invalid result: " + args.Result);
				DataFileDownloadFailed();
				return;
			}

			SessionInfo res = (SessionInfo)args.Result;
			// A null result from CreateFromSessionInfo counts as a parse failure, so FiascoInfo is
			// left null when offline mode is entered.
			wizard.FiascoInfo = FIASCOInfo.CreateFromSessionInfo(res);
			if (wizard.FiascoInfo != null) {
				wizard.ActivatePage(WizardPageName.TypicalSummary);
			} else {
				log.Error("Datafile parse error");
				DataFileDownloadFailed();
			}
		}

        /// <summary>
        /// Returns 0 on success and -1 when CreateFromValues yields null, after switching to
        /// offline mode. When newSessionID is true, a successful parse leaves the current page
        /// unchanged.
        /// </summary>
        private int DataFileValuesDownloaded(string version, string file, string md5, string session, long size, bool newSessionID)
        {
            wizard.FiascoInfo = FIASCOInfo.CreateFromValues(
                version, file, md5, session, size);
            if (wizard.FiascoInfo != null)
            {
                if (!newSessionID)
                    wizard.ActivatePage(WizardPageName.TypicalSummary);
                return(0);
            }
            else
            {
                log.Error("Datafile parse error");
                DataFileDownloadFailed();
                return (-1);
            }
        }

		/// <summary>
		/// Offline mode
		/// </summary>
		private void DataFileDownloadFailed() {
			log.Info("Enable offline mode");
			wizard.ActivatePage(WizardPageName.SelectFile);
		}

		/// <summary>
		/// Start download 
		/// </summary>
		public int DataFileDownloadStart(bool newSessionID) {
			// Returns the downloader's connection code, or -1 when offline mode is forced or the
			// downloaded values fail to parse.
			int result;
            int sessionErrors, bit;
			// Forced offline skips the server call and goes straight to file selection.
			if (wizard.Config.ForceOffline) {
				DataFileDownloadFailed();
				return(-1);
			}

            DataFileDownloader df = new DataFileDownloader(wizard);
            // The software version is sent as its original string, or empty when the device
            // reported none.
            result = df.DownloadData(
                wizard.FlasherLib.DeviceHWVer,
                wizard.FlasherLib.DeviceHWRev,
                wizard.FlasherLib.DeviceSWVersion != null ?
                    wizard.FlasherLib.DeviceSWVersion.OriginalString : String.Empty);

			// The hardware, timestamp and failed-login codes lead to the same pages as the
			// HardwareIDNotValid, TimestampMismatch and TooManyFailures flags. Only multiple errors
			// have to ask the server library for the flags.
			switch (result) {
                case (int)ServerLib.EConnectionErrors.CON_ERR_OK:
                    // On success the values are read back from the downloader as strings; md5 and
                    // session are passed on empty.
                    string s_version = df.getFiascoVersionString();
                    string s_name = df.getFiascoNameString();
                    string s_size = df.getFiascoSizeString();
                    // A missing size string keeps this 0, and a non-numeric one also gives 0
                    // because TryParse sets its out value to 0 on failure.
                    long l_size = 0;

                    if (s_size != null)
                        Int64.TryParse(s_size, out l_size);

                    if (DataFileValuesDownloaded(s_version, s_name,"","", l_size, newSessionID) == -1)
                        return(-1);
					break;
				case (int)ServerLib.EConnectionErrors.CON_ERR_SESSION_ID_ERR_HARDWARE_INVALID:
					wizard.ActivatePage(WizardPageName.UnsupportedDevice);
					break;
				case (int)ServerLib.EConnectionErrors.CON_ERR_SESSION_ID_ERR_TIMESTAMP_FAIL:
					ShowFlasherLibError(new FlasherLibrary.FlasherLibException_ClockMaladjusted());
					break;
				case (int)ServerLib.EConnectionErrors.CON_ERR_SESSION_ID_ERR_TOO_MANY_FAILED_LOGIN:
					wizard.ActivatePage(WizardPageName.TooManyFailures);
					break;
                case (int)ServerLib.EConnectionErrors.CON_ERR_SESSION_ID_ERR_MULTIPLE_ERRORS:
                    // The combined flags are tested in the same priority order as in
                    // DataFileDownloaded; e.g. flags holding both TimestampMismatch and
                    // TooManyFailures open only the clock error.
                    sessionErrors = df.serverLib.GetSessionIdError();
                    bit = (int)ServerError.HardwareIDNotValid;
                    log.Info(bit.ToString());
                    if ((sessionErrors & bit) == bit)
                    {
                        wizard.ActivatePage(WizardPageName.UnsupportedDevice);
                    }
                    else
                    {
                        bit = (int)ServerError.TimestampMismatch;
                        if ((sessionErrors & bit) == bit)
                        {
                            ShowFlasherLibError(new FlasherLibrary.FlasherLibException_ClockMaladjusted());
                        }
                        else
                        {
                            bit = (int)ServerError.TooManyFailures;
                            if ((sessionErrors & bit) == bit)
                            {
                                wizard.ActivatePage(WizardPageName.TooManyFailures);
                            }
                            else
                            {
                                DataFileDownloadFailed();
                            }
                        }
                    }
                    break;
				// Any other code, including unknown ones, enters offline mode while the code
				// itself is still returned to the caller.
				default:
					DataFileDownloadFailed();
					break;
			}
			return(result);
		}

		private string NullToEmpty(object obj) {
			if (obj == null)
				return String.Empty;
			else
				return obj.ToString();
		}

		/// <summary>
		/// Shows the error through the wizard
		/// </summary>
		private void ShowFlasherLibError(FlasherLibrary.FlasherLibException exception) {
			wizard.ShowFlasherLibError(exception);
        }
		#endregion
		
		#region Session verification



		/// <summary>
		/// Session verification completed handler
		/// </summary>
		private void VerifySessionDone(object sender, RunWorkerCompletedEventArgs args) {
			log.Info("VerifySessionDone()");
			// Unlike the download handler, failures here leave the current page in place: worker
			// errors and cancellation are only logged or ignored.
			if (args.Cancelled || (args.Error != null) || args.Result is Exception) {
				if (args.Error != null)
					log.Error("Errors during datafile download", args.Error);
				else if (args.Result is Exception)
					log.Error("Errors during datafile download");
				return;
			}
			// An Ok value changes nothing. HardwareIDNotValid has no page of its own here, so any
			// flags other than TimestampMismatch or TooManyFailures show the generic unknown
			// error.
			if (args.Result is ServerError) {
				ServerError serverErrors = (ServerError)args.Result;
				if (serverErrors == ServerError.Ok)
					return;
				log.Warn("Server returned errors");
				if ((serverErrors & ServerError.TimestampMismatch) == ServerError.TimestampMismatch) {
					ShowFlasherLibError(new FlasherLibrary.FlasherLibException_ClockMaladjusted());
					return;
				}
				if ((serverErrors & ServerError.TooManyFailures) == ServerError.TooManyFailures) {
					wizard.ActivatePage(WizardPageName.TooManyFailures);
					return;
				}
				ShowFlasherLibError(new FlasherLibrary.FlasherLibException_UnknownError());
				return;
			}
			if (!(args.Result is SessionInfo)) {
				log.Error("Invalid result: " + args.Result);
				ShowFlasherLibError(new FlasherLibrary.FlasherLibException_UnknownError());
				return;
			}

			SessionInfo res = (SessionInfo)args.Result;
			wizard.FiascoInfo = FIASCOInfo.CreateFromSessionInfo(res);
			// A null parse result is only logged, so FiascoInfo can become null after a
			// verification the server accepted.
			if (wizard.FiascoInfo == null)
				log.Error("Datafile parse error");
		}

		public bool VerifySessionStart(RunWorkerCompletedEventHandler verificationCompletedHandler) {
			// Returns false without contacting the server when no session is known; otherwise it
			// returns what VerifySession reports, and the outcome arrives later through the
			// completion event.
			if (wizard.FiascoInfo == null)
				return false;
			DataFileDownloader df = new DataFileDownloader(wizard);
			// VerifySessionDone is subscribed before the caller's handler, so both receive the
			// same completion arguments.
			df.OperationCompletedEvent += new RunWorkerCompletedEventHandler(VerifySessionDone);
			if (verificationCompletedHandler != null)
				df.OperationCompletedEvent += verificationCompletedHandler;
			return df.VerifySession(
				wizard.FiascoInfo.SessionKey,
				wizard.FlasherLib.DeviceHWVer,
				wizard.FlasherLib.DeviceHWRev,
				wizard.FlasherLib.DeviceSWVersion != null ?
					wizard.FlasherLib.DeviceSWVersion.OriginalString : String.Empty
			);
		}

		#endregion
        
	}
}
