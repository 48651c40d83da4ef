using System.IO;
using MD.Unikeys;
using Xunit;

namespace UsbKeyUpdater.Tests
{
	/// <summary>
	/// Finding keys and telling their kind: frmMain over MD.Unikeys and Solnolor.Net, against the key stand-in.
	/// </summary>
	public class DongleTests
	{
		[Fact]
		public void PluggingAndUnpluggingKeysIsPickedUpWhileRunning()
		{
			using (Keys oKeys = new Keys()) {
				FormDriver.Run(d => {
					d.AssertMessage("To get started, plug in your USB license key.");
					string sFirst = oKeys.Plug("first", Keys.FACTORY_PIN, 1);
					oKeys.Plug("second", Keys.FACTORY_PIN, 2);
					d.AssertMessage("There are 2 USB license keys plugged in.");
					File.Delete(sFirst);
					d.AssertMessage("This USB license key is not initialized.");
					Assert.Equal(2L, d.Get<long>("m_lPrevDongleHardwareID"));
				});
			}
		}

		[Theory]
		[InlineData("1 2 3 4", "This USB license key was not recognized.")]
		[InlineData(Keys.FACTORY_PIN, "This USB license key is not initialized.")]
		[InlineData(Keys.VENDOR_PIN, "Retrieving status of your USB license key...")]
		public void TheKindOfKeyComesFromWhichPinsLogOn(string Pin, string Message)
		{
			using (Keys oKeys = new Keys()) {
				oKeys.Plug("key", Pin, 1001);
				FormDriver.Run(d => d.AssertMessage(Message));
			}
		}

		[Fact]
		public void TheHardwareIdIsReadBeforeAnyLogonAndThePasswordsOnlyAfterIt()
		{
			using (Keys oKeys = new Keys()) {
				oKeys.Plug("key", Keys.VENDOR_PIN, 4000000001, "ONE%0ATWO");
				Dongle oDongle = Dongles.FindKeys()[0];

				Assert.Equal(4000000001, oDongle.HardwareID);
				Assert.Empty(RegEncrypt.SolnolorPasswords(ref oDongle));
				Assert.NotEqual(0, oDongle.Logon(1234, 1234, 1234, 1234));
				Assert.Empty(RegEncrypt.SolnolorPasswords(ref oDongle));
				Assert.Equal(0, oDongle.Logon(4029, 35433, 0, 0));
				Assert.Equal(new[] { "ONE", "TWO" }, RegEncrypt.SolnolorPasswords(ref oDongle));
				oDongle.LogOff();
				Assert.Empty(RegEncrypt.SolnolorPasswords(ref oDongle));
			}
		}

		[Fact]
		public void AWrittenPasswordListIsReadBackAndKeptInTheKey()
		{
			using (Keys oKeys = new Keys()) {
				oKeys.Plug("key", Keys.VENDOR_PIN, 7, "OLD");
				Dongle oDongle = Dongles.FindKeys()[0];
				oDongle.Logon(4029, 35433, 0, 0);
				string[] sLong = { new string('A', 40), "B-é", new string('C', 30) };

				Assert.Equal(0, RegEncrypt.SolnolorWritePasswords(oDongle, sLong, false));
				Assert.Equal(sLong, RegEncrypt.SolnolorPasswords(ref oDongle));
				Assert.Equal(0, RegEncrypt.SolnolorWritePasswords(oDongle, new[] { "D" }, true));

				oDongle = Dongles.FindKeys()[0];
				Assert.Equal(7, oDongle.HardwareID);
				oDongle.Logon(4029, 35433, 0, 0);
				Assert.Equal(new[] { sLong[0], sLong[1], sLong[2], "D" }, RegEncrypt.SolnolorPasswords(ref oDongle));
				Assert.NotEqual(0, RegEncrypt.SolnolorWritePasswords(oDongle, new[] { new string('E', 480) }, false));
			}
		}
	}
}
