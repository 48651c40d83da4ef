using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace UsbKeyUpdater.Tests
{
	/// <summary>
	/// The jobs that ask the key-update service: frmMain's own requests against the service stand-in.
	/// </summary>
	public class ServiceTests
	{
		/// <summary>
		/// The record for hardware id 1001 is activated and lists two passwords, P1 and P2.
		/// </summary>
		const string ACTIVATED = "{\"1001\": {\"activated\": true, \"passwords\": [\"P1\", \"P2\"]}}";
		/// <summary>
		/// The record for id 1001 is not activated, but its activate_by_email flag is true.
		/// </summary>
		const string NOT_ACTIVATED = "{\"1001\": {\"activated\": false, \"activate_by_email\": true}}";

		/// <summary>
		/// The key always holds "P1%0AP2". A record listing both P1 and P2 is expected to show the
		/// options panel, one listing only P1 the update panel, and an unactivated record the
		/// activation panel.
		/// </summary>
		[Theory]
		[InlineData(ACTIVATED, "pnlViewKeyOptions")]
		[InlineData("{\"1001\": {\"activated\": true, \"passwords\": [\"P1\"]}}", "pnlUpdateKey")]
		[InlineData(NOT_ACTIVATED, "pnlActivateKey")]
		public void TheKeysStatusFromTheTestServerShowsItsPanel(string Records, string Panel)
		{
			using (Keys oKeys = new Keys())
			using (new Service(Records)) {
				// The arguments are the key's file name, the vendor PIN, hardware id 1001 (which
				// matches the record's JSON key) and the key's contents.
				oKeys.Plug("key", Keys.VENDOR_PIN, 1001, "P1%0AP2");
				FormDriver.Run(d => {
					d.AssertShows(Panel);
					Assert.Equal("USB License Key Updater - TEST ENVIRONMENT", d.Form.Text);
					Assert.Empty(d.Dialogs);
				});
			}
		}

		[Theory]
		[InlineData(true, "Could not retrieve the status of your USB license key: This USB license key is not known.")]
		[InlineData(false, "Could not retrieve the status of your USB license key: Error: ConnectFailure")]
		public void AnUnknownKeyOrNoServerOffersRetryThenTellsTheFailure(bool ServerRuns, string Dialog)
		{
			using (Keys oKeys = new Keys())
			using (ServerRuns ? new Service("{}") : null) {
				oKeys.Plug("key", Keys.VENDOR_PIN, 1001);
				FormDriver.Run(d => {
					// Retry makes one more attempt, which fails the same way, and Cancel ends it,
					// so exactly two failure dialogs are expected.
					d.Answers.Enqueue("Retry");
					d.Answers.Enqueue("Cancel");
					d.AssertMessage("Could not retrieve the status of your USB license key.");
					Assert.Equal(2, d.Dialogs.Count);
					Assert.All(d.Dialogs, s => Assert.StartsWith(Dialog, s));
				});
			}
		}

		[Fact]
		public void UpdateAsksToConfirmThenReportsTheServicesRefusal()
		{
			using (Keys oKeys = new Keys())
			using (new Service(ACTIVATED)) {
				// The key holds only "OLD", so it does not match the service's list and the update
				// panel shows.
				oKeys.Plug("key", Keys.VENDOR_PIN, 1001, "OLD");
				FormDriver.Run(d => {
					d.AssertShows("pnlUpdateKey");
					// Answering No to the confirmation leaves the panel in place.
					d.Answers.Enqueue("No");
					d.Click("btnMainUpdateKey");
					Assert.True(d.Showing("pnlUpdateKey"));

					d.Answers.Enqueue("Yes");
					d.Answers.Enqueue("Cancel");
					d.Click("btnMainUpdateKey");
					d.AssertMessage("Could not retrieve updates for your USB license key.");
					// Dialogs[0] is the confirmation answered No, [1] the one answered Yes, and
					// [2] the service's refusal.
					Assert.StartsWith("Are you sure you want to update", d.Dialogs[1]);
					Assert.Equal("Could not retrieve updates for your USB license key: The password list of this USB license key is not available.", d.Dialogs[2]);
				});
				// After the refusal the key file still holds its old contents.
				Assert.Contains("mem OLD", File.ReadAllText(Path.Combine(oKeys.Folder, "key")));
			}
		}

		[Fact]
		public void ActivateTakesAnEmailThenShowsTheServicesErrorsAndGoesBack()
		{
			using (Keys oKeys = new Keys())
			using (new Service(NOT_ACTIVATED)) {
				oKeys.Plug("key", Keys.VENDOR_PIN, 1001);
				FormDriver.Run(d => {
					d.AssertShows("pnlActivateKey");
					d.Click("btnActivateKeyActivate");
					d.AssertShows("pnlActivateKeyPrompt");
					Assert.False(d.Get<System.Windows.Forms.Button>("btnActivateKeyPromptActivate").Enabled);
					// With the email box empty the prompt's Activate button stays disabled; typing
					// an address enables it.
					d.Get<System.Windows.Forms.TextBox>("txtActivateKeyPromptEmail").Text = "buyer@example.com";
					Assert.True(d.Get<System.Windows.Forms.Button>("btnActivateKeyPromptActivate").Enabled);

					d.Answers.Enqueue("OK");
					d.Click("btnActivateKeyPromptActivate");
					// The test waits for the error dialog rather than reading d.Dialogs right
					// after the click.
					Assert.True(d.WaitFor(() => d.Dialogs.Count == 1));
					Assert.Equal("Could not activate your USB license key\r\nThis USB license key cannot be activated with this email address.", d.Dialogs[0]);
					d.AssertShows("pnlActivateKeyPrompt");

					d.Click("btnActivateKeyPromptCancel");
					d.AssertShows("pnlActivateKey");
				});
			}
		}

		[Fact]
		public void AKeyThatCannotBeActivatedByEmailGetsNoPrompt()
		{
			using (Keys oKeys = new Keys())
			using (new Service("{\"1001\": {\"activated\": false}}")) {
				oKeys.Plug("key", Keys.VENDOR_PIN, 1001);
				FormDriver.Run(d => {
					d.AssertShows("pnlActivateKey");
					d.Answers.Enqueue("OK");
					d.Click("btnActivateKeyActivate");
					Assert.StartsWith("Your USB license key cannot be activated using this program.", d.Dialogs[0]);
					Assert.True(d.Showing("pnlActivateKey"));
				});
			}
		}

		[Fact]
		public void AServerThatAsksForCredentialsGetsThemAndAnswers()
		{
			using (Keys oKeys = new Keys())
			using (new Service(ACTIVATED, "--user reseller --password s3cret")) {
				oKeys.Plug("key", Keys.VENDOR_PIN, 1001, "P1%0AP2");
				FormDriver.Run(d => {
					d.Answers.Enqueue("reseller|OK");
					d.Answers.Enqueue("s3cret|OK");
					d.AssertShows("pnlViewKeyOptions");
					Assert.Equal(new[] { "Username:", "Password:" }, d.Dialogs);
				});
			}
		}

		/// <summary>
		/// Debian's Mono never hands a URL to xdg-open: it only runs a program of that very name, looked up from the
		/// working directory. So the test puts a recorder there, under the exact URL that must be opened.
		/// </summary>
		[Fact]
		public void SeeAvailableOptionsOpensTheKeysPageAndCloses()
		{
			string sUrl = "http://127.0.0.1:18080/usbkeyupdater/?action=viewkeyoptions&hardwareId=1001";
			// A fresh GUID-named folder keeps concurrent or leftover runs apart.
			string sBrowser = Path.Combine(Path.GetTempPath(), "browser-" + Guid.NewGuid().ToString("N"));
			string sOpened = Path.Combine(sBrowser, "opened");
			// Combining with the URL turns its slashes into nested folders, which the next step
			// creates before the script is written.
			string sRecorder = Path.Combine(sBrowser, sUrl);
			string sDirectory = Environment.CurrentDirectory;

			Directory.CreateDirectory(Path.GetDirectoryName(sRecorder));
			// The script writes its own path ($0) into the file named opened.
			File.WriteAllText(sRecorder, "#!/bin/sh\necho \"$0\" > " + sOpened + "\n");
			Process.Start("chmod", "+x \"" + sRecorder + "\"").WaitForExit();
			using (Keys oKeys = new Keys())
			using (new Service(ACTIVATED)) {
				oKeys.Plug("key", Keys.VENDOR_PIN, 1001, "P1%0AP2");
				FormDriver.Run(d => {
					d.AssertShows("pnlViewKeyOptions");
					// The working directory changes only around the click and is restored in
					// finally, so later code does not run from the temporary folder.
					Environment.CurrentDirectory = sBrowser;
					try {
						d.Click("btnViewKeyOptions");
					} finally {
						Environment.CurrentDirectory = sDirectory;
					}
					Assert.True(d.Form.IsDisposed);
				});
			}
			// The recorder runs as a separate process, so the test polls for up to 5000 ms until
			// its output is present and non-empty.
			Assert.True(System.Threading.SpinWait.SpinUntil(() => File.Exists(sOpened) && File.ReadAllText(sOpened).Length > 0, 5000));
			// $0 is the recorder's full path, so it must end with "/" followed by the exact URL.
			Assert.EndsWith("/" + sUrl, File.ReadAllText(sOpened).Trim());
			Directory.Delete(sBrowser, true);
		}
	}
}
