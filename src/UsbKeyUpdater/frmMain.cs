/*
 * Runs a single window that watches for USB license keys, asks a web service about the one plugged
 * in, and writes passwords from that service onto the key to update or activate it. A one-second
 * timer calls RefreshDongles. That method finds the keys, sorts the key by two logon attempts and,
 * when the key changes, cancels pending requests and starts a status query. Each web call runs on
 * its own thread through MakeApiRequestAsync, and its result is posted back to the form's thread.
 * There a per-request callback sets m_lDongleStatus and calls UpdateControls. UpdateControls maps
 * the key count, type and status to one visible panel, so every state change has to be followed by
 * a call to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using MD.Unikeys;
using Newtonsoft.Json;
using System.Net;

namespace UsbKeyUpdater
{
	/// <summary>
	/// The form holds all state the callbacks share: the current key, its type and status, the
	/// cached activation methods, the saved credentials and the handles of requests still in
	/// flight.
	/// </summary>
	class frmMain : System.Windows.Forms.Form
	{		
		/// <summary>
		/// Result of the logon probe in RefreshDongles; None means neither set of logon codes was
		/// accepted.
		/// </summary>
		enum DongleType
		{
			None,
			Uninitialized,
			Initialized
		}
		
		/// <summary>
		/// Pairs a base address with a production flag. ApiUrl and UserLandingUrl append text
		/// directly onto Url, so Url needs its own trailing separator.
		/// </summary>
		class ServerEnvironment 
		{
			string m_sUrl;
			bool m_IsProduction;

			public ServerEnvironment(string Url, bool IsProduction)
			{
				m_sUrl = Url;
				m_IsProduction = IsProduction;
			}

			public string Url
			{
				get { return m_sUrl; }
			}

			public bool IsProduction
			{
				get { return m_IsProduction; }
			}
		}
		
		/// <summary>
		/// Base for every API call; MakeApiRequestSingle appends an "?action=..." query to it.
		/// </summary>
		string ApiUrl
		{
			get { return m_oCurrentEnvironment.Url + "usbkeyupdater/"; }
		}
		
		/// <summary>
		/// Used only by ViewKeyOptions to build the page opened in the browser.
		/// </summary>
		string UserLandingUrl
		{
			get { return m_oCurrentEnvironment.Url + "usbkeyupdater/"; }
		}

		/// <summary>
		/// False for any address taken from the ServerUrl app setting, which makes
		/// UpdateForIsProduction tag the window title.
		/// </summary>
		bool IsProduction
		{
			get { return m_oCurrentEnvironment.IsProduction; }
		}

		/// <summary>
		/// Workflow step for an Initialized key; UpdateControls reads it only when exactly one key
		/// is present and its type is Initialized.
		/// </summary>
		enum DongleStatusEnum
		{
			RetrievingStatus,
			UpdatesAvailable,
			NoUpdatesAvailable,
			RetrieveFailed,
			RetrievingPasswords,
			RetrievePasswordsFailed,
			UpdatingKey,
			NeedsToBeActivated,
			ActivatePrompt,
			Activating,
			ActivateFailed,
			ActivateUpdatingKey
		}
		
		//webrequest

		class DongleStatusRequest
		{
			/// <summary>
			/// These request and response classes go through Json.NET, so their public field names
			/// are the JSON property names on the wire.
			/// </summary>
			public long HardwareId;
			public string[] Passwords;
		}

		/// <summary>
		/// The callback checks NeedsToBeActivated before UpdatesAvailable, so activation wins when
		/// both are true. A non-empty Error brings up the retry prompt.
		/// </summary>
		class DongleStatusResponse
		{
			public bool UpdatesAvailable;
			public bool NeedsToBeActivated;
			public DongleStatusResponseActivationMethods AvailableActivationMethods;
			public string Error;
		}

		/// <summary>
		/// Cached in m_oAvailableActivationMethods; ActivateKeyPrompt opens the email prompt only
		/// when ConfirmActivationEmail is true.
		/// </summary>
		class DongleStatusResponseActivationMethods
		{
			public bool ConfirmActivationEmail;
		}

		class DonglePasswordsRequest
		{
			public long HardwareId;
			public string[] Passwords;
		}

		/// <summary>
		/// A null Passwords array is treated as an empty list and still written to the key.
		/// </summary>
		class DonglePasswordsResponse
		{
			public string[] Passwords;
			public string Error;
		}

		class DongleActivateConfirmActivationEmailRequest
		{
			public long HardwareId;
			public string[] Passwords;
			public string ActivationEmail;
		}

		/// <summary>
		/// When Success is false, each entry of Errors is shown on its own line in one message box.
		/// </summary>
		class DongleActivateConfirmActivationEmailResponse
		{
			public bool Success;
			public string[] Passwords;
			public string[] Errors;
		}
		
		/// <summary>
		/// The single key being worked on. It is null once zero or several keys are seen, and each
		/// hardware action checks it first.
		/// </summary>
		Dongle m_oDongle;
		DongleType m_lDongleType;
		DongleStatusEnum m_lDongleStatus;
		/// <summary>
		/// Hardware id from the last poll, or 0 when not exactly one key was present. A change
		/// starts a new status query, and ViewKeyOptions puts it in the page address.
		/// </summary>
		long m_lPrevDongleHardwareID;
		/// <summary>
		/// Set only when the status response says activation is needed.
		/// </summary>
		DongleStatusResponseActivationMethods m_oAvailableActivationMethods;

		//http methods
		
		class MakeApiRequestAsyncState<ResponseType> where ResponseType : class
		{
			/// <summary>
			/// Carries one request's inputs and callback to the worker thread and back, and is
			/// itself the State argument passed to MakeApiRequestAsyncCompleteCallback.
			/// </summary>
			public frmMain Form;
			public AsyncHandle AsyncHandle;
			
			public string HttpVerb;
			public string Url;
			
			public object Payload;
			
			/// <summary>
			/// The caller's own object, handed back unchanged to CompleteCallback; every caller
			/// here passes null.
			/// </summary>
			public object State;
			
			public MakeApiRequestAsyncCompleteDelegate<ResponseType> CompleteCallback;
			
			/// <summary>
			/// Context of the thread that built this object. MakeApiRequestAsync builds it on the
			/// form's thread, so the result is posted back there; on a thread with no context,
			/// Current is null.
			/// </summary>
			SynchronizationContext m_oContext;
			
			public MakeApiRequestAsyncState()
			{
				AsyncHandle = new AsyncHandle();
				m_oContext = SynchronizationContext.Current;
			}
			
			//hands the response from the worker thread to the form's thread
			public void InvokeRequestAsyncCompleteCallback(ApiResponse<ResponseType> Response)
			{
				// Post queues the call and returns at once, so the worker thread ends and the
				// callback later runs on the form's thread, where controls may be touched.
				m_oContext.Post(delegate { Form.MakeApiRequestAsyncCompleteCallback<ResponseType>(this, Response); }, null);
			}
		}
		
		/// <summary>
		/// Flag shared by the form and one pending request. Only the completion callback reads it,
		/// so a cancelled request still finishes on the network and only its result is dropped.
		/// </summary>
		class AsyncHandle
		{
			public bool Cancelled;
			
			public AsyncHandle()
			{
				Cancelled = false;
			}
		}
		
		/// <summary>
		/// Signature of the per-request completion callbacks; State is the caller's object, not the
		/// internal request state.
		/// </summary>
		delegate void MakeApiRequestAsyncCompleteDelegate<ResponseType>(object State, ApiResponse<ResponseType> Response) where ResponseType : class;
		
		/// <summary>
		/// Each constructor sets exactly one of Error and Response. Response can still be null
		/// without an error when the body deserializes to null, and each callback handles that.
		/// </summary>
		class ApiResponse<ResponseType> where ResponseType : class
		{
			public WebException Error;
			public ResponseType Response;
			
			public ApiResponse(WebException TheError)
			{
				Error = TheError;
			}
			
			public ApiResponse(ResponseType TheResponse)
			{
				Response = TheResponse;
			}
		}
		
		/// <summary>
		/// Key count from the last poll; UpdateControls branches on it.
		/// </summary>
		long m_lPrevDongleCount;
		/// <summary>
		/// Empty until the server answers 401; after that, every request sends these credentials.
		/// </summary>
		string m_sUsername;
		string m_sPassword;
		/// <summary>
		/// Handles of requests not yet completed; CancelAsyncApiRequests flags and clears them.
		/// </summary>
		List<AsyncHandle> m_oAsyncHandles;
		const string PROGRAM_NAME = "USB License Key Updater";
		
		ServerEnvironment m_oEnvironmentProduction;
		ServerEnvironment m_oEnvironmentDevelopmentStl1;
		ServerEnvironment m_oCurrentEnvironment;
		
		public frmMain() : base()
		{
			// Polling starts only once the form is shown; before that, the constructor runs one
			// forced refresh itself.
			Shown += frmMain_Shown;
			
			m_sUsername = "";
			m_sPassword = "";
			m_oAsyncHandles = new List<AsyncHandle>();
			
			m_oEnvironmentProduction = new ServerEnvironment("https://www.vendor.example/", true);
			m_oEnvironmentDevelopmentStl1 = new ServerEnvironment("https://devserver.example/vendor/", false);
			m_oCurrentEnvironment = m_oEnvironmentProduction;
			
			// A non-empty ServerUrl app setting replaces the production environment and is marked
			// non-production.
			string sServerUrl = System.Configuration.ConfigurationManager.AppSettings["ServerUrl"];
			if (!string.IsNullOrEmpty(sServerUrl)) { m_oCurrentEnvironment = new ServerEnvironment(sServerUrl, false); }
			
			//This call is required by the designer.
			InitializeComponent();
				
			//Add any initialization after the InitializeComponent() call.
			RefreshDongles(true);
			// Must run after InitializeComponent, which sets Text to PROGRAM_NAME and would
			// otherwise overwrite the suffix.
			UpdateForIsProduction();
		}
		
		void UpdateForIsProduction()
		{
			if (IsProduction) { return; }
			
			Text = Text + " - TEST ENVIRONMENT";
		}
		
		/// <summary>
		/// Force re-queries the server even when nothing changed; the write, activate and Go Back
		/// paths use it. UBound of an empty array is -1, so no keys gives a count of 0.
		/// </summary>
		void RefreshDongles(bool Force)
		{
			Dongle[] oDongles = Dongles.FindKeys();
			bool bUpdateControls = false;
			bool bRetrieveDongleStatus = false;
			long lDongleCount = Information.UBound(oDongles) + 1L;
			long lDongleHardwareID = 0L;
			
			if (lDongleCount == 1L) {
				m_oDongle = oDongles[0];
				
				lDongleHardwareID = m_oDongle.HardwareID;
				
				// Logon code sets are tried in this order: the first accepted gives Uninitialized,
				// the second gives Initialized, and neither gives None.
				if (m_oDongle.Logon(1234, 1234, 1234, 1234) == 0) {
					m_lDongleType = DongleType.Uninitialized;
				} else if (m_oDongle.Logon(4029, 35433, 0, 0) == 0) {
					m_lDongleType = DongleType.Initialized;
				} else {
					m_lDongleType = DongleType.None;
				}
				
				// A status query starts only on a new hardware id or on Force, whatever the logon
				// result. The same key on every tick does nothing, while swapping keys cancels
				// pending requests and re-queries.
				if (lDongleHardwareID != m_lPrevDongleHardwareID || Force) {
					CancelAsyncApiRequests();
					
					m_lDongleStatus = DongleStatusEnum.RetrievingStatus;
					
					bRetrieveDongleStatus = true;
					
					bUpdateControls = true;
				}
			} else {
				// With zero or several keys, the held key is logged off and dropped. The screen
				// redraws only when the count changes, for example from 2 to 3 keys.
				m_lPrevDongleHardwareID = -1L;
				
				if (m_oDongle != null) {
					m_oDongle.LogOff();
					m_oDongle = null;
				}
				
				if (m_lPrevDongleCount != lDongleCount || Force) {					
					CancelAsyncApiRequests();
					
					bUpdateControls = true;
				}
			}
			
			// Stores 0 when not exactly one key is present, so plugging any key back in later
			// counts as a change.
			m_lPrevDongleHardwareID = lDongleHardwareID;
			m_lPrevDongleCount = lDongleCount;
			
			// Controls update before the request starts so the "Retrieving status" text is already
			// painted.
			if (bUpdateControls) { UpdateControls(); }
			if (bRetrieveDongleStatus) { RetrieveDongleStatus(); }
		}
		
		/// <summary>
		/// Sends the hardware id and the passwords read from the key; the answer arrives later in
		/// RetrieveDongleStatusCompleteCallback.
		/// </summary>
		void RetrieveDongleStatus()
		{
			DongleStatusRequest oRequest = new DongleStatusRequest();
			
			if (m_oDongle == null) { return; }
			
			oRequest.HardwareId = m_oDongle.HardwareID;
			oRequest.Passwords = RegEncrypt.SolnolorPasswords(ref m_oDongle);

			MakeApiRequestAsync<DongleStatusResponse>("POST", "?action=apigetusbkeyupdatesavailable", oRequest, null, RetrieveDongleStatusCompleteCallback);
		}
		
		/// <summary>
		/// Transport errors and server-reported errors both offer Retry. Retry re-sends and returns
		/// without redrawing, so the screen keeps its current message; Cancel marks the status
		/// RetrieveFailed.
		/// </summary>
		void RetrieveDongleStatusCompleteCallback(object State, ApiResponse<DongleStatusResponse> Response)
		{
			if (Response.Error != null) {  //something failed, for example could not connect to the server
				if (Interaction.MsgBox("Could not retrieve the status of your USB license key: " + Response.Error.Message + "\r\n\r\nPlease make sure this computer is connected to the internet and your firewall allows this program to access the internet.", MsgBoxStyle.RetryCancel, PROGRAM_NAME) == Constants.vbRetry) {
					RetrieveDongleStatus();
					return;
				} else {
					m_lDongleStatus = DongleStatusEnum.RetrieveFailed;
				}
			} else {
				if (Response.Response != null && !string.IsNullOrEmpty(Response.Response.Error)) { //something failed, for example invalid hardware id
					if (Interaction.MsgBox("Could not retrieve the status of your USB license key: " + Response.Response.Error, MsgBoxStyle.RetryCancel, PROGRAM_NAME) == Constants.vbRetry) {
						RetrieveDongleStatus();
						return;
					} else {
						m_lDongleStatus = DongleStatusEnum.RetrieveFailed;
					}
				} else {
					// A null body without an error counts as a failed retrieval.
					if (Response.Response == null) {
						m_lDongleStatus = DongleStatusEnum.RetrieveFailed;
					} else if (Response.Response.NeedsToBeActivated) {
						m_lDongleStatus = DongleStatusEnum.NeedsToBeActivated;
						m_oAvailableActivationMethods = Response.Response.AvailableActivationMethods;
					} else if (Response.Response.UpdatesAvailable) {
						m_lDongleStatus = DongleStatusEnum.UpdatesAvailable;
					} else {
						m_lDongleStatus = DongleStatusEnum.NoUpdatesAvailable;
					}
				}
			}
			
			UpdateControls();
		}
		
		/// <summary>
		/// Shows one panel for the current count, type and status. For example, a count of 3 gives
		/// "There are 3 USB license keys plugged in...".
		/// </summary>
		void UpdateControls()
		{
			if (m_lPrevDongleCount == 1L) {
				switch (m_lDongleType) {
					case DongleType.None:
						lblMessage.Text = "This USB license key was not recognized.\r\n\r\nPlease plug in a different USB license key.";
						ShowMainPanel(pnlMessage);
						break;
					case DongleType.Uninitialized:
						lblMessage.Text = "This USB license key is not initialized.\r\n\r\nPlease plug in a different USB license key.";
						ShowMainPanel(pnlMessage);
						break;
					case DongleType.Initialized:
						switch (m_lDongleStatus) {
							case DongleStatusEnum.RetrievingStatus:
								lblMessage.Text = "Retrieving status of your USB license key...";
								ShowMainPanel(pnlMessage);
								break;
							case DongleStatusEnum.UpdatesAvailable:
								ShowMainPanel(pnlUpdateKey);
								break;
							case DongleStatusEnum.NoUpdatesAvailable:
								ShowMainPanel(pnlViewKeyOptions);
								break;
							case DongleStatusEnum.RetrieveFailed:
								lblMessage.Text = "Could not retrieve the status of your USB license key.";
								ShowMainPanel(pnlMessage);
								break;
							case DongleStatusEnum.RetrievingPasswords:
								lblMessage.Text = "Retrieving updates for your USB license key.\r\n\r\nDo not unplug the USB license key or turn off your computer.";
								ShowMainPanel(pnlMessage);
								break;
							case DongleStatusEnum.RetrievePasswordsFailed:
								lblMessage.Text = "Could not retrieve updates for your USB license key.";
								ShowMainPanel(pnlMessage);
								break;
							case DongleStatusEnum.UpdatingKey:
								lblMessage.Text = "Updating your USB license key.\r\n\r\nDo not unplug the USB license key or turn off your computer.";
								ShowMainPanel(pnlMessage);
								break;
							case DongleStatusEnum.NeedsToBeActivated:
								ShowMainPanel(pnlActivateKey);
								break;
							case DongleStatusEnum.ActivatePrompt:
								// Recomputes the Activate button from the email box before the
								// prompt is shown.
								UpdateFieldsOnActivatePrompt();
								ShowMainPanel(pnlActivateKeyPrompt);
								break;
							case DongleStatusEnum.Activating:
								lblMessage.Text = "Attempting to activate your USB license key.\r\n\r\nDo not unplug the USB license key or turn off your computer.";
								ShowMainPanel(pnlMessage);
								break;
							case DongleStatusEnum.ActivateFailed:
								lblMessage.Text = "Could not activate your USB license key.";
								ShowMainPanel(pnlMessage);
								break;
							case DongleStatusEnum.ActivateUpdatingKey:
								lblMessage.Text = "Activating your USB license key.\r\n\r\nDo not unplug the USB license key or turn off your computer.";
								ShowMainPanel(pnlMessage);
								break;
						}
						break;
				}
			} else {
				if (m_lPrevDongleCount == 0L) {
					lblMessage.Text = "To get started, plug in your USB license key.";
				} else {
					lblMessage.Text = "There are " + Conversions.ToString(m_lPrevDongleCount) + " USB license keys plugged in.  You can only update one USB license key at a time.\r\n\r\nPlease unplug all USB license keys except the one you would like to update.";
				}
				
				ShowMainPanel(pnlMessage);
			}
			
			// Forces an immediate repaint; WriteDonglePasswords and ActivateWriteDonglePasswords
			// then block the form's thread on the key write, so without it the new message would
			// not appear.
			Refresh();
		}
			
		private void frmMain_Shown(object sender, EventArgs e)
		{
			// The interval set in InitializeComponent is 1000 ms.
			tmrRefreshDongles.Enabled = true;
		}
		
		private void tmrRefreshDongles_Tick(object sender, EventArgs e)
		{
			// Disabled during the refresh so another tick cannot start a refresh before this one
			// returns.
			tmrRefreshDongles.Enabled = false;
			
			RefreshDongles(false);
			
			tmrRefreshDongles.Enabled = true;
		}

        //button click methods
		
		void ViewKeyOptions()
		{
			// Opens the landing page with the last polled hardware id, which is 0 when no single
			// key is present, then closes the form.
			string sUrl = UserLandingUrl + "?action=viewkeyoptions&hardwareId=" + Conversions.ToString(m_lPrevDongleHardwareID);
			System.Diagnostics.Process.Start(sUrl);
			
			Close();
		}

		private void btnViewKeyOptions_Click(object sender, EventArgs e)
		{
			ViewKeyOptions();
		}

		private void btnMainUpdateKeyViewKeyOptions_Click(object sender, EventArgs e)
		{
			ViewKeyOptions();
		}
		
		private void btnActivateKeyViewKeyOptions_Click(object sender, EventArgs e)
		{
			ViewKeyOptions();
		}
		
		/// <summary>
		/// Asks for confirmation before anything else. The status is shown before the request
		/// starts.
		/// </summary>
		void UpdateKey()
		{
			if (Interaction.MsgBox("Are you sure you want to update your USB license key?\r\n\r\nDo not unplug the USB license key or turn off your computer during the update.", Constants.vbYesNo, PROGRAM_NAME) != Constants.vbYes) { 
				return; 
			}
			
			if (m_oDongle == null) { return; }
			
			m_lDongleStatus = DongleStatusEnum.RetrievingPasswords;
			
			UpdateControls();
			
			RetrieveDonglePasswords();
		}

		private void btnMainUpdateKey_Click(object sender, EventArgs e)
		{
			UpdateKey();
		}
		
		void RetrieveDonglePasswords()
		{
			DonglePasswordsRequest oRequest = new DonglePasswordsRequest();
			
			if (m_oDongle == null) { return; }
			
			oRequest.HardwareId = m_oDongle.HardwareID;
			oRequest.Passwords = RegEncrypt.SolnolorPasswords(ref m_oDongle);

			// Same payload as the status query under a different action; the answer goes to
			// RetrieveDonglePasswordsCompleteCallback.
			MakeApiRequestAsync<DonglePasswordsResponse>("POST", "?action=apigetusbkeypasswordlist", oRequest, null, RetrieveDonglePasswordsCompleteCallback);
		}
		
		/// <summary>
		/// Retry keeps the RetrievingPasswords message. On success the method returns without
		/// UpdateControls, because WriteDonglePasswords redraws and refreshes by itself.
		/// </summary>
		void RetrieveDonglePasswordsCompleteCallback(object State, ApiResponse<DonglePasswordsResponse> Response)
		{
			if (Response.Error != null) {
				if (Interaction.MsgBox("Could not retrieve updates for your USB license key: " + Response.Error.Message + "\r\n\r\nPlease make sure this computer is connected to the internet and your firewall allows this program to access the internet.", MsgBoxStyle.RetryCancel, PROGRAM_NAME) == Constants.vbRetry) {
					RetrieveDonglePasswords();
					return;
				} else {
					m_lDongleStatus = DongleStatusEnum.RetrievePasswordsFailed;
				}
			} else if (Response.Response != null && !string.IsNullOrEmpty(Response.Response.Error)) {
				if (Interaction.MsgBox("Could not retrieve updates for your USB license key: " + Response.Response.Error, MsgBoxStyle.RetryCancel, PROGRAM_NAME) == Constants.vbRetry) {
					RetrieveDonglePasswords();
					return;
				} else {
					m_lDongleStatus = DongleStatusEnum.RetrievePasswordsFailed;
				}
			} else if (Response.Response == null) {
				m_lDongleStatus = DongleStatusEnum.RetrievePasswordsFailed;
			} else {
				if (Response.Response.Passwords == null) {
					WriteDonglePasswords(new string[0]);
				} else {
					WriteDonglePasswords(Response.Response.Passwords);
				}
				
				return;
			}
			
			UpdateControls();
		}
		
		/// <summary>
		/// The UpdatingKey message is painted before the write, which runs on the form's thread.
		/// The forced refresh afterwards re-queries status so the screen matches the key's new
		/// content.
		/// </summary>
		void WriteDonglePasswords(string[] ThePasswords)
		{
			if (m_oDongle == null) { return; }
			
			m_lDongleStatus = DongleStatusEnum.UpdatingKey;
			
			UpdateControls();
			
			RegEncrypt.SolnolorWritePasswords(m_oDongle, ThePasswords, false);

			Interaction.MsgBox("Successfully updated your USB license key.", MsgBoxStyle.OkOnly, PROGRAM_NAME);
			
			RefreshDongles(true);
		}

		private void btnActivateKeyActivate_Click(object sender, EventArgs e)
		{
			ActivateKeyPrompt();
		}
		
		private void UpdateFieldsOnActivatePrompt()
		{
			// Any non-empty text enables Activate; the address format is not checked here.
			btnActivateKeyPromptActivate.Enabled = (txtActivateKeyPromptEmail.Text != "");
		}

		/// <summary>
		/// Refuses unless the cached methods allow email confirmation, then clears the email box.
		/// UpdateControls also recomputes the button, which matters when the box was already empty
		/// and TextChanged does not fire.
		/// </summary>
		private void ActivateKeyPrompt()
		{
			if (m_oAvailableActivationMethods == null || !m_oAvailableActivationMethods.ConfirmActivationEmail) {
				Interaction.MsgBox("Your USB license key cannot be activated using this program.  Please click \"See Available Options\" for assistance activating your USB license key.", MsgBoxStyle.OkOnly, PROGRAM_NAME);
				return;
			}
            
			txtActivateKeyPromptEmail.Text = "";
            
			m_lDongleStatus = DongleStatusEnum.ActivatePrompt;
            
			UpdateControls();
		}
		
		void txtActivateKeyPromptEmail_TextChanged(object sender, EventArgs e)
		{
			UpdateFieldsOnActivatePrompt();
		}
		
		void btnActivateKeyPromptActivate_Click(object sender, EventArgs e)
		{
			ActivateKeyConfirmActivationEmail();
		}
		
		/// <summary>
		/// Sends the email typed in the prompt with the hardware id and key passwords. A Retry from
		/// the callback calls this again and reads the box's current text.
		/// </summary>
		void ActivateKeyConfirmActivationEmail()
		{
			DongleActivateConfirmActivationEmailRequest oRequest = new DongleActivateConfirmActivationEmailRequest();
			
			if (m_oDongle == null) { return; }
			
			m_lDongleStatus = DongleStatusEnum.Activating;
            
			UpdateControls();
			
			oRequest.HardwareId = m_oDongle.HardwareID;
			oRequest.Passwords = RegEncrypt.SolnolorPasswords(ref m_oDongle);
			oRequest.ActivationEmail = txtActivateKeyPromptEmail.Text;
            
			MakeApiRequestAsync<DongleActivateConfirmActivationEmailResponse>("POST", "?action=apiactivateusbkeyconfirmactivationemail", oRequest, null, ActivateConfirmActivationEmailCompleteCallback);
		}

		/// <summary>
		/// Transport errors offer Retry or end in ActivateFailed, and success writes the returned
		/// passwords. Otherwise server errors are listed: Errors of ["A","B"] gives "Could not
		/// activate your USB license key", "A" and "B" on separate lines, and no errors gives a
		/// trailing period. The prompt is then shown again with the typed email kept.
		/// </summary>
		void ActivateConfirmActivationEmailCompleteCallback(object State, ApiResponse<DongleActivateConfirmActivationEmailResponse> Response)
		{
			if (Response.Error != null) {
				if (Interaction.MsgBox("Could not activate your USB license key: " + Response.Error.Message + "\r\n\r\nPlease make sure this computer is connected to the internet and your firewall allows this program to access the internet.", MsgBoxStyle.RetryCancel, PROGRAM_NAME) == Constants.vbRetry) {
					ActivateKeyConfirmActivationEmail();
					return;
				} else {
					m_lDongleStatus = DongleStatusEnum.ActivateFailed;
                    
					UpdateControls();
				}
			} else if (Response.Response != null && Response.Response.Success) {
				ActivateWriteDonglePasswords(Response.Response.Passwords);
			} else {
				string sMessage = "Could not activate your USB license key";
                
				if (Response.Response != null && Response.Response.Errors != null && Response.Response.Errors.Length > 0) {
					sMessage += "\r\n" + string.Join("\r\n", Response.Response.Errors);
				} else {
					sMessage += ".";
				}
				
				Interaction.MsgBox(sMessage, Constants.vbOKOnly, PROGRAM_NAME);
				
				m_lDongleStatus = DongleStatusEnum.ActivatePrompt;
                
				UpdateControls();
			}
		}
		
		/// <summary>
		/// A null password list becomes empty. The write runs on the form's thread after the
		/// message is painted, and a forced refresh follows.
		/// </summary>
		void ActivateWriteDonglePasswords(string[] ThePasswords)
		{
			if (m_oDongle == null) { return; }
			
			if (ThePasswords == null) { ThePasswords = new string[0]; }
			
			m_lDongleStatus = DongleStatusEnum.ActivateUpdatingKey;
			
			UpdateControls();
			
			RegEncrypt.SolnolorWritePasswords(m_oDongle, ThePasswords, false);

			Interaction.MsgBox("Successfully activated your USB license key.", MsgBoxStyle.OkOnly, PROGRAM_NAME);
			
			RefreshDongles(true);
		}
		
		void btnActivateKeyPromptHelp_Click(object sender, EventArgs e)
		{
			ViewKeyOptions();
		}
		
		void btnActivateKeyPromptCancel_Click(object sender, EventArgs e)
		{
			// Leaves the prompt by forcing a refresh, which re-queries the status from the server.
			RefreshDongles(true);
		}
		
		/// <summary>
		/// Makes exactly one of the five panels visible; suspending layout batches the five
		/// visibility changes into one layout pass.
		/// </summary>
		void ShowMainPanel(System.Windows.Forms.Panel ThePanel)
		{
			System.Windows.Forms.Panel[] oPanels = { pnlMessage, pnlViewKeyOptions, pnlUpdateKey, pnlActivateKey, pnlActivateKeyPrompt };
			
			tlpMain.SuspendLayout();
			
			foreach (System.Windows.Forms.Panel oPanel in oPanels) {
				oPanel.Visible = (oPanel == ThePanel);
			}
			
			tlpMain.ResumeLayout();
		}
		
		//http methods
		ApiResponse<ResponseType> MakeApiRequestSingle<ResponseType>(string HttpVerb, string Url, object Payload) where ResponseType : class
		{
			// Runs on the worker thread. It serializes Payload to JSON, sends it, reads the whole
			// body and deserializes it into ResponseType. Every failure becomes an ApiResponse
			// carrying a WebException. Those built for IO or parse errors have no HTTP response,
			// so they never lead to the credential prompt.
			Stream oRequestStream = null;
			StreamWriter oRequestWriter = null;
			HttpWebResponse oResponse = null;
			Stream oResponseStream = null;
			StreamReader oResponseReader = null;
			var oRequest = WebRequest.Create(ApiUrl + Url);
			
			oRequest.Method = HttpVerb;
			// Credentials are attached only after the user has typed them in response to a 401.
			if (m_sUsername != "" || m_sPassword != "") { oRequest.Credentials = new NetworkCredential(m_sUsername, m_sPassword); }
			oRequest.ContentType = "application/json";
			
			string responseString;
			
			if (Payload != null) {
				// send request JSON
				try {
					oRequestStream = oRequest.GetRequestStream();
					oRequestWriter = new StreamWriter(oRequestStream);
					
					oRequestWriter.Write(JsonConvert.SerializeObject(Payload));
				} catch (WebException oError) {
					return new ApiResponse<ResponseType>(oError);
				} catch (IOException) {
					return new ApiResponse<ResponseType>(new WebException("Unable to send data."));
				} finally {
					// The writer is closed before the stream so buffered JSON is flushed into the
					// request body first.
					if (oRequestWriter != null) { oRequestWriter.Close(); }
					if (oRequestStream != null) { oRequestStream.Close(); }
				}
			}
			
			// get response JSON
			try {
				// GetResponse throws a WebException for error status codes such as 401; that
				// exception carries the HttpWebResponse which MakeApiRequestAsyncCompleteCallback
				// inspects.
				oResponse = (HttpWebResponse) oRequest.GetResponse();
				oResponseStream = oResponse.GetResponseStream();
				oResponseReader = new StreamReader(oResponseStream);
				
				responseString = oResponseReader.ReadToEnd();
			} catch (WebException oError) {
				return new ApiResponse<ResponseType>(oError);
			} catch (IOException) {
				return new ApiResponse<ResponseType>(new WebException("Unable to read data."));
			} finally {
				if (oResponseReader != null) { oResponseReader.Close(); }
				if (oResponseStream != null) { oResponseStream.Close(); }
				if (oResponse != null) { oResponse.Close(); }
			}
			
			try {
				// Any exception from deserialization is reported as a parse error instead of being
				// thrown.
				return new ApiResponse<ResponseType>(JsonConvert.DeserializeObject<ResponseType>(responseString));
			} catch (Exception) {
				return new ApiResponse<ResponseType>(new WebException("Unable to parse JSON response."));
			}
		}

		/// <summary>
		/// Must be called on the form's thread. The state object captures that thread's context,
		/// and m_oAsyncHandles has no locking. The handle is registered before the thread starts,
		/// so a cancel right afterwards still reaches it.
		/// </summary>
		void MakeApiRequestAsync<ResponseType>(string HttpVerb, string Url, object Payload, object State, MakeApiRequestAsyncCompleteDelegate<ResponseType> CompleteCallback) where ResponseType : class
		{
			MakeApiRequestAsyncState<ResponseType> oState = new MakeApiRequestAsyncState<ResponseType>();
			Thread oThread = new Thread(MakeApiRequestAsyncThread<ResponseType>);
			
			oState.Form = this;
			oState.HttpVerb = HttpVerb;
			oState.Url = Url;
			oState.Payload = Payload;
			oState.State = State;
			oState.CompleteCallback = CompleteCallback;
			
			m_oAsyncHandles.Add(oState.AsyncHandle);
			
			oThread.Start(oState);
		}
		
		void MakeApiRequestAsyncThread<ResponseType>(object State) where ResponseType : class
		{
			MakeApiRequestAsyncState<ResponseType> oState = (MakeApiRequestAsyncState<ResponseType>) State;
			// The worker only builds the response and posts it back; it never touches controls.
			var oResponse = MakeApiRequestSingle<ResponseType>(oState.HttpVerb, oState.Url, oState.Payload);
            
			oState.InvokeRequestAsyncCompleteCallback(oResponse);
		}
		
		void MakeApiRequestAsyncCompleteCallback<ResponseType>(object State, ApiResponse<ResponseType> Response) where ResponseType : class
		{
			MakeApiRequestAsyncState<ResponseType> oState = (MakeApiRequestAsyncState<ResponseType>) State;
			
			// Removed whether or not it was cancelled; cancelled results are dropped with no
			// callback.
			m_oAsyncHandles.Remove(oState.AsyncHandle);
			
			if (oState.AsyncHandle.Cancelled) { return; }
			
			// On 401 the user is asked for a username and password. If either is non-empty, the
			// same request is sent again with a fresh handle and the same callback; if both are
			// empty, the 401 error reaches the callback as usual.
			if (Response.Error != null && Response.Error.Response is HttpWebResponse && (Response.Error.Response as HttpWebResponse).StatusCode == HttpStatusCode.Unauthorized) {
				m_sUsername = Interaction.InputBox("Username:", PROGRAM_NAME, "");
				m_sPassword = Interaction.InputBox("Password:", PROGRAM_NAME, "");
				
				if (m_sUsername != "" || m_sPassword != "") {
					MakeApiRequestAsync<ResponseType>(oState.HttpVerb, oState.Url, oState.Payload, oState.State, oState.CompleteCallback);
					return;
				}
			}

			if (oState.CompleteCallback != null) { oState.CompleteCallback(oState.State, Response); }
		}
		
		/// <summary>
		/// Flags stay set on the handle objects that in-flight state still references, so clearing
		/// the list does not lose the cancellation.
		/// </summary>
		void CancelAsyncApiRequests()
		{
			foreach (AsyncHandle oHandle in m_oAsyncHandles) {
				oHandle.Cancelled = true;
			}
			
			m_oAsyncHandles.Clear();
		}
		
		//designer
		
		System.ComponentModel.IContainer components;
		System.Windows.Forms.Label lblMessage;
		System.Windows.Forms.Timer tmrRefreshDongles;
		System.Windows.Forms.Label lblViewKeyOptionsDetail;
		System.Windows.Forms.Button btnViewKeyOptions;
		System.Windows.Forms.Label lblViewKeyOptionsHeader;
		System.Windows.Forms.Label lblMainUpdateKeyDetail;
		System.Windows.Forms.Button btnMainUpdateKey;
		System.Windows.Forms.Label lblMainUpdateKeyHeader;
		System.Windows.Forms.TableLayoutPanel tlpMain;
		System.Windows.Forms.Panel pnlViewKeyOptions;
		System.Windows.Forms.Panel pnlUpdateKey;
		System.Windows.Forms.Panel pnlMessage;
		System.Windows.Forms.Label lblMainUpdateKeyViewKeyOptions;
		System.Windows.Forms.Button btnMainUpdateKeyViewKeyOptions;
		System.Windows.Forms.Label lblMainUpdateKeyRecommended;
		System.Windows.Forms.Panel pnlActivateKey;
		System.Windows.Forms.Label lblActivateKeyActivateRecommended;
		System.Windows.Forms.Label lblActivateKeyViewKeyOptions;
		System.Windows.Forms.Button btnActivateKeyViewKeyOptions;
		System.Windows.Forms.Label lblActivateKeyActivateDetail;
		System.Windows.Forms.Label lblActivateKeyHeader;
		System.Windows.Forms.Button btnActivateKeyActivate;
		System.Windows.Forms.Panel pnlActivateKeyPrompt;
		System.Windows.Forms.Label lblActivateKeyPromptHeader;
		System.Windows.Forms.Label lblActivateKeyPromptIntro;
		System.Windows.Forms.Label lblActivateKeyPromptEmail;
		System.Windows.Forms.TextBox txtActivateKeyPromptEmail;
		System.Windows.Forms.Button btnActivateKeyPromptActivate;
		System.Windows.Forms.Button btnActivateKeyPromptCancel;
		System.Windows.Forms.Button btnActivateKeyPromptHelp;
		
		protected override void Dispose(bool disposing)
		{
			try {
				// The components container owns the refresh timer, so disposing it also stops
				// polling.
				if (disposing && components != null) { components.Dispose(); }
			} finally {
				base.Dispose(disposing);
			}
		}
		
		/// <summary>
		/// Builds five panels in the rows of tlpMain, laid out as if all were visible;
		/// ShowMainPanel later keeps only one visible. This also sets the title to PROGRAM_NAME and
		/// the timer interval to 1000 ms.
		/// </summary>
		void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager oResources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
			lblMessage = new System.Windows.Forms.Label();
			lblViewKeyOptionsDetail = new System.Windows.Forms.Label();
			btnViewKeyOptions = new System.Windows.Forms.Button();
			lblViewKeyOptionsHeader = new System.Windows.Forms.Label();
			lblMainUpdateKeyDetail = new System.Windows.Forms.Label();
			btnMainUpdateKey = new System.Windows.Forms.Button();
			lblMainUpdateKeyHeader = new System.Windows.Forms.Label();
			tmrRefreshDongles = new System.Windows.Forms.Timer(components);
			tlpMain = new System.Windows.Forms.TableLayoutPanel();
			pnlActivateKeyPrompt = new System.Windows.Forms.Panel();
			btnActivateKeyPromptHelp = new System.Windows.Forms.Button();
			btnActivateKeyPromptCancel = new System.Windows.Forms.Button();
			btnActivateKeyPromptActivate = new System.Windows.Forms.Button();
			txtActivateKeyPromptEmail = new System.Windows.Forms.TextBox();
			lblActivateKeyPromptEmail = new System.Windows.Forms.Label();
			lblActivateKeyPromptIntro = new System.Windows.Forms.Label();
			lblActivateKeyPromptHeader = new System.Windows.Forms.Label();
			pnlActivateKey = new System.Windows.Forms.Panel();
			lblActivateKeyActivateRecommended = new System.Windows.Forms.Label();
			lblActivateKeyViewKeyOptions = new System.Windows.Forms.Label();
			btnActivateKeyViewKeyOptions = new System.Windows.Forms.Button();
			lblActivateKeyActivateDetail = new System.Windows.Forms.Label();
			lblActivateKeyHeader = new System.Windows.Forms.Label();
			btnActivateKeyActivate = new System.Windows.Forms.Button();
			pnlMessage = new System.Windows.Forms.Panel();
			pnlUpdateKey = new System.Windows.Forms.Panel();
			lblMainUpdateKeyRecommended = new System.Windows.Forms.Label();
			lblMainUpdateKeyViewKeyOptions = new System.Windows.Forms.Label();
			btnMainUpdateKeyViewKeyOptions = new System.Windows.Forms.Button();
			pnlViewKeyOptions = new System.Windows.Forms.Panel();
			tlpMain.SuspendLayout();
			pnlActivateKeyPrompt.SuspendLayout();
			pnlActivateKey.SuspendLayout();
			pnlMessage.SuspendLayout();
			pnlUpdateKey.SuspendLayout();
			pnlViewKeyOptions.SuspendLayout();
			SuspendLayout();
			
			// lblMessage
			lblMessage.Dock = System.Windows.Forms.DockStyle.Fill;
			lblMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
			lblMessage.Location = new System.Drawing.Point(0, 0);
			lblMessage.Margin = new System.Windows.Forms.Padding(0);
			lblMessage.Name = "lblMessage";
			lblMessage.Padding = new System.Windows.Forms.Padding(20);
			lblMessage.Size = new System.Drawing.Size(441, 135);
			lblMessage.TabIndex = 0;
			lblMessage.Text = "Message";
			lblMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			
			// lblViewKeyOptionsDetail
			lblViewKeyOptionsDetail.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
			lblViewKeyOptionsDetail.Location = new System.Drawing.Point(161, 59);
			lblViewKeyOptionsDetail.Name = "lblViewKeyOptionsDetail";
			lblViewKeyOptionsDetail.Size = new System.Drawing.Size(260, 56);
			lblViewKeyOptionsDetail.TabIndex = 2;
			lblViewKeyOptionsDetail.Text = "Open website to see available options for this USB license key.";
			lblViewKeyOptionsDetail.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			
			// btnViewKeyOptions
			btnViewKeyOptions.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
			btnViewKeyOptions.Location = new System.Drawing.Point(20, 59);
			btnViewKeyOptions.Name = "btnViewKeyOptions";
			btnViewKeyOptions.Size = new System.Drawing.Size(124, 56);
			btnViewKeyOptions.TabIndex = 1;
			btnViewKeyOptions.Text = "See Available Options";
			btnViewKeyOptions.UseVisualStyleBackColor = true;
			btnViewKeyOptions.Click += btnViewKeyOptions_Click;
			
			// lblViewKeyOptionsHeader
			lblViewKeyOptionsHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
			lblViewKeyOptionsHeader.Location = new System.Drawing.Point(20, 20);
			lblViewKeyOptionsHeader.Name = "lblViewKeyOptionsHeader";
			lblViewKeyOptionsHeader.Size = new System.Drawing.Size(401, 25);
			lblViewKeyOptionsHeader.TabIndex = 0;
			lblViewKeyOptionsHeader.Text = "You have a USB license key plugged in.";
			
			// lblMainUpdateKeyDetail
			lblMainUpdateKeyDetail.AutoSize = true;
			lblMainUpdateKeyDetail.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
			lblMainUpdateKeyDetail.Location = new System.Drawing.Point(161, 89);
			lblMainUpdateKeyDetail.Name = "lblMainUpdateKeyDetail";
			lblMainUpdateKeyDetail.Size = new System.Drawing.Size(181, 16);
			lblMainUpdateKeyDetail.TabIndex = 10;
			lblMainUpdateKeyDetail.Text = "Update this USB license key.";
			lblMainUpdateKeyDetail.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			
			// btnMainUpdateKey
			btnMainUpdateKey.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
			btnMainUpdateKey.Location = new System.Drawing.Point(20, 59);
			btnMainUpdateKey.Name = "btnMainUpdateKey";
			btnMainUpdateKey.Size = new System.Drawing.Size(124, 56);
			btnMainUpdateKey.TabIndex = 1;
			btnMainUpdateKey.Text = "Update USB License Key";
			btnMainUpdateKey.UseVisualStyleBackColor = true;
			btnMainUpdateKey.Click += btnMainUpdateKey_Click;
			
			// lblMainUpdateKeyHeader
			lblMainUpdateKeyHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
			lblMainUpdateKeyHeader.Location = new System.Drawing.Point(20, 20);
			lblMainUpdateKeyHeader.Name = "lblMainUpdateKeyHeader";
			lblMainUpdateKeyHeader.Size = new System.Drawing.Size(401, 25);
			lblMainUpdateKeyHeader.TabIndex = 0;
			lblMainUpdateKeyHeader.Text = "An update is available for this USB license key.";
			
			// tmrRefreshDongles
			tmrRefreshDongles.Interval = 1000;
			tmrRefreshDongles.Tick += tmrRefreshDongles_Tick;
			
			// tlpMain
			tlpMain.AutoSize = true;
			tlpMain.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			tlpMain.BackColor = System.Drawing.Color.Transparent;
			tlpMain.ColumnCount = 1;
			tlpMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			tlpMain.Controls.Add(pnlActivateKeyPrompt, 0, 4);
			tlpMain.Controls.Add(pnlActivateKey, 0, 3);
			tlpMain.Controls.Add(pnlMessage, 0, 0);
			tlpMain.Controls.Add(pnlUpdateKey, 0, 2);
			tlpMain.Controls.Add(pnlViewKeyOptions, 0, 1);
			tlpMain.Location = new System.Drawing.Point(0, 0);
			tlpMain.Margin = new System.Windows.Forms.Padding(0);
			tlpMain.Name = "tlpMain";
			tlpMain.RowCount = 5;
			tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			tlpMain.Size = new System.Drawing.Size(441, 929);
			tlpMain.TabIndex = 2;
			
			// pnlActivateKeyPrompt
			pnlActivateKeyPrompt.Controls.Add(btnActivateKeyPromptHelp);
			pnlActivateKeyPrompt.Controls.Add(btnActivateKeyPromptCancel);
			pnlActivateKeyPrompt.Controls.Add(btnActivateKeyPromptActivate);
			pnlActivateKeyPrompt.Controls.Add(txtActivateKeyPromptEmail);
			pnlActivateKeyPrompt.Controls.Add(lblActivateKeyPromptEmail);
			pnlActivateKeyPrompt.Controls.Add(lblActivateKeyPromptIntro);
			pnlActivateKeyPrompt.Controls.Add(lblActivateKeyPromptHeader);
			pnlActivateKeyPrompt.Location = new System.Drawing.Point(0, 708);
			pnlActivateKeyPrompt.Margin = new System.Windows.Forms.Padding(0);
			pnlActivateKeyPrompt.Name = "pnlActivateKeyPrompt";
			pnlActivateKeyPrompt.Size = new System.Drawing.Size(441, 221);
			pnlActivateKeyPrompt.TabIndex = 13;
			
			// btnActivateKeyPromptHelp
			btnActivateKeyPromptHelp.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
			btnActivateKeyPromptHelp.Location = new System.Drawing.Point(134, 175);
			btnActivateKeyPromptHelp.Name = "btnActivateKeyPromptHelp";
			btnActivateKeyPromptHelp.Size = new System.Drawing.Size(83, 26);
			btnActivateKeyPromptHelp.TabIndex = 5;
			btnActivateKeyPromptHelp.Text = "Get Help";
			btnActivateKeyPromptHelp.UseVisualStyleBackColor = true;
			btnActivateKeyPromptHelp.Click += btnActivateKeyPromptHelp_Click;
			
			// btnActivateKeyPromptCancel
			btnActivateKeyPromptCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
			btnActivateKeyPromptCancel.Location = new System.Drawing.Point(223, 175);
			btnActivateKeyPromptCancel.Name = "btnActivateKeyPromptCancel";
			btnActivateKeyPromptCancel.Size = new System.Drawing.Size(83, 26);
			btnActivateKeyPromptCancel.TabIndex = 6;
			btnActivateKeyPromptCancel.Text = "Go Back";
			btnActivateKeyPromptCancel.UseVisualStyleBackColor = true;
			btnActivateKeyPromptCancel.Click += btnActivateKeyPromptCancel_Click;
			
			// btnActivateKeyPromptActivate
			btnActivateKeyPromptActivate.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
			btnActivateKeyPromptActivate.Location = new System.Drawing.Point(338, 115);
			btnActivateKeyPromptActivate.Name = "btnActivateKeyPromptActivate";
			btnActivateKeyPromptActivate.Size = new System.Drawing.Size(83, 26);
			btnActivateKeyPromptActivate.TabIndex = 4;
			btnActivateKeyPromptActivate.Text = "Activate";
			btnActivateKeyPromptActivate.UseVisualStyleBackColor = true;
			btnActivateKeyPromptActivate.Click += btnActivateKeyPromptActivate_Click;
			
			// txtActivateKeyPromptEmail
			txtActivateKeyPromptEmail.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
			txtActivateKeyPromptEmail.Location = new System.Drawing.Point(124, 117);
			txtActivateKeyPromptEmail.Name = "txtActivateKeyPromptEmail";
			txtActivateKeyPromptEmail.Size = new System.Drawing.Size(208, 22);
			txtActivateKeyPromptEmail.TabIndex = 3;
			txtActivateKeyPromptEmail.TextChanged += txtActivateKeyPromptEmail_TextChanged;
			
			// lblActivateKeyPromptEmail
			lblActivateKeyPromptEmail.AutoSize = true;
			lblActivateKeyPromptEmail.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
			lblActivateKeyPromptEmail.Location = new System.Drawing.Point(20, 120);
			lblActivateKeyPromptEmail.Name = "lblActivateKeyPromptEmail";
			lblActivateKeyPromptEmail.Size = new System.Drawing.Size(98, 16);
			lblActivateKeyPromptEmail.TabIndex = 2;
			lblActivateKeyPromptEmail.Text = "Email address:";
			lblActivateKeyPromptEmail.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			
			// lblActivateKeyPromptIntro
			lblActivateKeyPromptIntro.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
			lblActivateKeyPromptIntro.Location = new System.Drawing.Point(20, 59);
			lblActivateKeyPromptIntro.Name = "lblActivateKeyPromptIntro";
			lblActivateKeyPromptIntro.Size = new System.Drawing.Size(401, 36);
			lblActivateKeyPromptIntro.TabIndex = 1;
			lblActivateKeyPromptIntro.Text = "To activate your USB license key, enter the email address that was used to purchase the license.";
			
			// lblActivateKeyPromptHeader
			lblActivateKeyPromptHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
			lblActivateKeyPromptHeader.Location = new System.Drawing.Point(20, 20);
			lblActivateKeyPromptHeader.Name = "lblActivateKeyPromptHeader";
			lblActivateKeyPromptHeader.Size = new System.Drawing.Size(401, 25);
			lblActivateKeyPromptHeader.TabIndex = 0;
			lblActivateKeyPromptHeader.Text = "Activate USB License Key";
			lblActivateKeyPromptHeader.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			
			// pnlActivateKey
			pnlActivateKey.Controls.Add(lblActivateKeyActivateRecommended);
			pnlActivateKey.Controls.Add(lblActivateKeyViewKeyOptions);
			pnlActivateKey.Controls.Add(btnActivateKeyViewKeyOptions);
			pnlActivateKey.Controls.Add(lblActivateKeyActivateDetail);
			pnlActivateKey.Controls.Add(lblActivateKeyHeader);
			pnlActivateKey.Controls.Add(btnActivateKeyActivate);
			pnlActivateKey.Location = new System.Drawing.Point(0, 489);
			pnlActivateKey.Margin = new System.Windows.Forms.Padding(0);
			pnlActivateKey.Name = "pnlActivateKey";
			pnlActivateKey.Size = new System.Drawing.Size(441, 219);
			pnlActivateKey.TabIndex = 12;
			
			// lblActivateKeyActivateRecommended
			lblActivateKeyActivateRecommended.AutoSize = true;
			lblActivateKeyActivateRecommended.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
			lblActivateKeyActivateRecommended.Location = new System.Drawing.Point(161, 69);
			lblActivateKeyActivateRecommended.Name = "lblActivateKeyActivateRecommended";
			lblActivateKeyActivateRecommended.Size = new System.Drawing.Size(123, 16);
			lblActivateKeyActivateRecommended.TabIndex = 2;
			lblActivateKeyActivateRecommended.Text = "(Recommended)";
			
			// lblActivateKeyViewKeyOptions
			lblActivateKeyViewKeyOptions.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
			lblActivateKeyViewKeyOptions.Location = new System.Drawing.Point(161, 143);
			lblActivateKeyViewKeyOptions.Name = "lblActivateKeyViewKeyOptions";
			lblActivateKeyViewKeyOptions.Size = new System.Drawing.Size(260, 56);
			lblActivateKeyViewKeyOptions.TabIndex = 5;
			lblActivateKeyViewKeyOptions.Text = "Open website to see available options for this USB license key.";
			lblActivateKeyViewKeyOptions.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			
			// btnActivateKeyViewKeyOptions
			btnActivateKeyViewKeyOptions.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
			btnActivateKeyViewKeyOptions.Location = new System.Drawing.Point(20, 143);
			btnActivateKeyViewKeyOptions.Name = "btnActivateKeyViewKeyOptions";
			btnActivateKeyViewKeyOptions.Size = new System.Drawing.Size(124, 56);
			btnActivateKeyViewKeyOptions.TabIndex = 4;
			btnActivateKeyViewKeyOptions.Text = "See Available Options";
			btnActivateKeyViewKeyOptions.UseVisualStyleBackColor = true;
			btnActivateKeyViewKeyOptions.Click += btnActivateKeyViewKeyOptions_Click;
			
			// lblActivateKeyActivateDetail
			lblActivateKeyActivateDetail.AutoSize = true;
			lblActivateKeyActivateDetail.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
			lblActivateKeyActivateDetail.Location = new System.Drawing.Point(161, 89);
			lblActivateKeyActivateDetail.Name = "lblActivateKeyActivateDetail";
			lblActivateKeyActivateDetail.Size = new System.Drawing.Size(184, 16);
			lblActivateKeyActivateDetail.TabIndex = 3;
			lblActivateKeyActivateDetail.Text = "Activate this USB license key.";
			lblActivateKeyActivateDetail.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			
			// lblActivateKeyHeader
			lblActivateKeyHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
			lblActivateKeyHeader.Location = new System.Drawing.Point(20, 20);
			lblActivateKeyHeader.Name = "lblActivateKeyHeader";
			lblActivateKeyHeader.Size = new System.Drawing.Size(401, 25);
			lblActivateKeyHeader.TabIndex = 0;
			lblActivateKeyHeader.Text = "This USB license key is ready to be activated.";
			
			// btnActivateKeyActivate
			btnActivateKeyActivate.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
			btnActivateKeyActivate.Location = new System.Drawing.Point(20, 59);
			btnActivateKeyActivate.Name = "btnActivateKeyActivate";
			btnActivateKeyActivate.Size = new System.Drawing.Size(124, 56);
			btnActivateKeyActivate.TabIndex = 1;
			btnActivateKeyActivate.Text = "Activate USB License Key";
			btnActivateKeyActivate.UseVisualStyleBackColor = true;
			btnActivateKeyActivate.Click += btnActivateKeyActivate_Click;
			
			// pnlMessage
			pnlMessage.Controls.Add(lblMessage);
			pnlMessage.Location = new System.Drawing.Point(0, 0);
			pnlMessage.Margin = new System.Windows.Forms.Padding(0);
			pnlMessage.Name = "pnlMessage";
			pnlMessage.Size = new System.Drawing.Size(441, 135);
			pnlMessage.TabIndex = 11;
			
			// pnlUpdateKey
			pnlUpdateKey.Controls.Add(lblMainUpdateKeyRecommended);
			pnlUpdateKey.Controls.Add(lblMainUpdateKeyViewKeyOptions);
			pnlUpdateKey.Controls.Add(btnMainUpdateKeyViewKeyOptions);
			pnlUpdateKey.Controls.Add(lblMainUpdateKeyDetail);
			pnlUpdateKey.Controls.Add(lblMainUpdateKeyHeader);
			pnlUpdateKey.Controls.Add(btnMainUpdateKey);
			pnlUpdateKey.Location = new System.Drawing.Point(0, 270);
			pnlUpdateKey.Margin = new System.Windows.Forms.Padding(0);
			pnlUpdateKey.Name = "pnlUpdateKey";
			pnlUpdateKey.Size = new System.Drawing.Size(441, 219);
			pnlUpdateKey.TabIndex = 1;
			
			// lblMainUpdateKeyRecommended
			lblMainUpdateKeyRecommended.AutoSize = true;
			lblMainUpdateKeyRecommended.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
			lblMainUpdateKeyRecommended.Location = new System.Drawing.Point(161, 69);
			lblMainUpdateKeyRecommended.Name = "lblMainUpdateKeyRecommended";
			lblMainUpdateKeyRecommended.Size = new System.Drawing.Size(123, 16);
			lblMainUpdateKeyRecommended.TabIndex = 2;
			lblMainUpdateKeyRecommended.Text = "(Recommended)";
			
			// lblMainUpdateKeyViewKeyOptions
			lblMainUpdateKeyViewKeyOptions.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
			lblMainUpdateKeyViewKeyOptions.Location = new System.Drawing.Point(161, 143);
			lblMainUpdateKeyViewKeyOptions.Name = "lblMainUpdateKeyViewKeyOptions";
			lblMainUpdateKeyViewKeyOptions.Size = new System.Drawing.Size(260, 56);
			lblMainUpdateKeyViewKeyOptions.TabIndex = 4;
			lblMainUpdateKeyViewKeyOptions.Text = "Open website to see available options for this USB license key.";
			lblMainUpdateKeyViewKeyOptions.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			
			// btnMainUpdateKeyViewKeyOptions
			btnMainUpdateKeyViewKeyOptions.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
			btnMainUpdateKeyViewKeyOptions.Location = new System.Drawing.Point(20, 143);
			btnMainUpdateKeyViewKeyOptions.Name = "btnMainUpdateKeyViewKeyOptions";
			btnMainUpdateKeyViewKeyOptions.Size = new System.Drawing.Size(124, 56);
			btnMainUpdateKeyViewKeyOptions.TabIndex = 3;
			btnMainUpdateKeyViewKeyOptions.Text = "See Available Options";
			btnMainUpdateKeyViewKeyOptions.UseVisualStyleBackColor = true;
			btnMainUpdateKeyViewKeyOptions.Click += btnMainUpdateKeyViewKeyOptions_Click;
			
			// pnlViewKeyOptions
			pnlViewKeyOptions.Controls.Add(lblViewKeyOptionsDetail);
			pnlViewKeyOptions.Controls.Add(lblViewKeyOptionsHeader);
			pnlViewKeyOptions.Controls.Add(btnViewKeyOptions);
			pnlViewKeyOptions.Location = new System.Drawing.Point(0, 135);
			pnlViewKeyOptions.Margin = new System.Windows.Forms.Padding(0);
			pnlViewKeyOptions.Name = "pnlViewKeyOptions";
			pnlViewKeyOptions.Size = new System.Drawing.Size(441, 135);
			pnlViewKeyOptions.TabIndex = 0;
			
			// frmMain
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			AutoSize = true;
			AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			ClientSize = new System.Drawing.Size(441, 940);
			Controls.Add(tlpMain);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			Icon = (System.Drawing.Icon) oResources.GetObject("$this.Icon");
			MaximizeBox = false;
			Name = "frmMain";
			StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			Text = PROGRAM_NAME;
			tlpMain.ResumeLayout(false);
			pnlActivateKeyPrompt.ResumeLayout(false);
			pnlActivateKeyPrompt.PerformLayout();
			pnlActivateKey.ResumeLayout(false);
			pnlActivateKey.PerformLayout();
			pnlMessage.ResumeLayout(false);
			pnlUpdateKey.ResumeLayout(false);
			pnlUpdateKey.PerformLayout();
			pnlViewKeyOptions.ResumeLayout(false);
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
