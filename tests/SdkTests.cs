using System.Threading;
using Solnolor.Net.Communication;
using Solnolor.Net.Definition;
using Solnolor.Net.ErrorHandler;
using Solnolor.Net.Lock;
using Solnolor.Net.Protocol;
using Xunit;

namespace UsbKeyUpdater.Tests
{
	/// <summary>
	/// Solnolor.Net: the exchange with a key of the key stand-in, and the checks that the exchange rests on.
	/// </summary>
	public class SdkTests
	{
		static long FirstKey(CommunicationLayer Layer)
		{
			long[] lHandles;
			Assert.Equal(1, Layer.KeyManager.HID_EnumTheHIDDevs(KeyDefinition.KEY_VENDER_ID, KeyDefinition.KEY_Product_ID, out lHandles));
			return lHandles[0];
		}

		static byte[] Request(params byte[] Bytes)
		{
			byte[] bData = new byte[KeyDefinition.HID_REPORT_FRAME];
			Bytes.CopyTo(bData, 0);
			return bData;
		}

		/// <summary>A response to the frame as the key frames it: channel, errors, data from byte 3, random, BCC.</summary>
		static byte[] Response(byte[] Frame, byte Error, params byte[] Data)
		{
			byte[] bResponse = new byte[KeyDefinition.HID_REPORT_FRAME + 6];
			bResponse[0] = Frame[1];
			bResponse[2] = Error;
			Data.CopyTo(bResponse, 3);
			bResponse[43] = Frame[42];
			bResponse[44] = Frame[43];
			bResponse[45] = CommunicationLayer.SolnoLor_STD_Crc_Check(bResponse);
			return bResponse;
		}

		[Fact]
		public void AnExchangeReachesTheKeyAndBringsItsAnswerBack()
		{
			using (Keys oKeys = new Keys()) {
				oKeys.Plug("key", Keys.FACTORY_PIN, 0x0A0B0C0D);
				CommunicationLayer oLayer = new CommunicationLayer();
				long lKey = FirstKey(oLayer);
				byte[] bAnswer = new byte[KeyDefinition.HID_REPORT_FRAME];

				Assert.Equal(0, oLayer.Protocol_SecExchange(lKey, enmAppCommand.ReadMemory, 0, Request(0xE0, 0x01, 4), bAnswer));
				Assert.Equal(new byte[] { 0x0D, 0x0C, 0x0B, 0x0A, 0 }, new[] { bAnswer[0], bAnswer[1], bAnswer[2], bAnswer[3], bAnswer[4] });
				Assert.Equal(ErrorCode.E_Successfully, ErrorCodeHandler.LastError);
			}
		}

		[Fact]
		public void TheKeysRefusalsBecomeTheirErrorsAndTheLockIsReleased()
		{
			using (Keys oKeys = new Keys()) {
				oKeys.Plug("key", Keys.FACTORY_PIN, 1);
				CommunicationLayer oLayer = new CommunicationLayer();
				long lKey = FirstKey(oLayer);

				Assert.Equal(5, oLayer.Protocol_SecExchange(lKey, enmAppCommand.Logon, 0, Request(1, 2, 3, 4), null));
				Assert.Equal(ErrorCode.E_Chip_Invalid_UPin, ErrorCodeHandler.LastError);
				Assert.Equal(5, oLayer.Protocol_SecExchange(lKey, enmAppCommand.ReadMemory, 0, Request(0, 0, 16), null));
				Assert.Equal(ErrorCode.E_Chip_Low_AccessRight, ErrorCodeHandler.LastError);
				Assert.Equal(5, oLayer.Protocol_SecExchange(lKey, (enmAppCommand) 0x7F, 0, Request(), null));
				Assert.Equal(ErrorCode.E_Chip_Invalid_Command, ErrorCodeHandler.LastError);

				Thread oOwner = new Thread(() => MutexLock.Lock());
				oOwner.Start();
				oOwner.Join();
				Assert.Equal(0, oLayer.Protocol_SecExchange(lKey, enmAppCommand.ReadMemory, 0, Request(0xE0, 0x01, 4), null));

				long lLocked = -1;
				Thread oOther = new Thread(() => { lLocked = MutexLock.Lock(); MutexLock.UnLock(); });
				oOther.Start();
				oOther.Join();
				Assert.Equal(0, lLocked);
			}
		}

		[Fact]
		public void TheKeyTakesAFrameOnlyWithItsChecksumInTheLastByte()
		{
			using (Keys oKeys = new Keys()) {
				oKeys.Plug("key", Keys.FACTORY_PIN, 1);
				CommunicationLayer oLayer = new CommunicationLayer();
				long lKey = FirstKey(oLayer);
				DataUnitSend oSend = new DataUnitSend();
				byte[] bFrame = oSend.CreateCommand(enmAppCommand.LogOff, enmChannelType.Diagnosis, 0, Request());
				byte[] bResponse = new byte[KeyDefinition.HID_REPORT_FRAME + 6];
				DataUnitReceive oReceive = new DataUnitReceive();

				bFrame[bFrame.Length - 1] = (byte) (CommunicationLayer.SolnoLor_STD_Crc_Check(bFrame) ^ 0xFF);
				Assert.Equal(0, oLayer.KeyManager.HID_SendCommand(lKey, bFrame, ref bResponse, 0));
				oReceive.ParseResponse(enmChannelType.Diagnosis, bResponse);
				Assert.Equal(5, oSend.ValidateResponse(oReceive));
				Assert.Equal(ErrorCode.E_Chip_BCC, ErrorCodeHandler.LastError);

				bFrame[bFrame.Length - 1] = CommunicationLayer.SolnoLor_STD_Crc_Check(bFrame);
				oLayer.KeyManager.HID_SendCommand(lKey, bFrame, ref bResponse, 0);
				oReceive.ParseResponse(enmChannelType.Diagnosis, bResponse);
				Assert.Equal(0, oSend.ValidateResponse(oReceive));
			}
		}

		[Fact]
		public void AResponseMustEchoTheChannelAndTheRandomAndCarriesItsDataAfterTheHeader()
		{
			DataUnitSend oSend = new DataUnitSend();
			byte[] bFrame = oSend.CreateCommand(enmAppCommand.ReadMemory, enmChannelType.Diagnosis, 0, Request());
			DataUnitReceive oReceive = new DataUnitReceive();

			oReceive.ParseResponse(enmChannelType.Diagnosis, Response(bFrame, 0, 7, 8, 9));
			Assert.Equal(0, oSend.ValidateResponse(oReceive));
			Assert.Equal(new byte[] { 7, 8, 9 }, new[] { oReceive.ResponseData[0], oReceive.ResponseData[1], oReceive.ResponseData[2] });

			byte[] bResponse = Response(bFrame, 0);
			bResponse[43] ^= 1;
			oReceive.ParseResponse(enmChannelType.Diagnosis, bResponse);
			Assert.Equal(4, oSend.ValidateResponse(oReceive));
			Assert.Equal(ErrorCode.E_Protocol_Exchange_RndErr, ErrorCodeHandler.LastError);

			bResponse = Response(bFrame, 0);
			bResponse[0] ^= 1;
			oReceive.ParseResponse(enmChannelType.Diagnosis, bResponse);
			Assert.Equal(1, oSend.ValidateResponse(oReceive));
			Assert.Equal(ErrorCode.E_Protocol_Exchange_InvalidCHN, ErrorCodeHandler.LastError);
		}

		[Theory]
		[InlineData((byte) ChipErrorCode.ERRORINFORNG, (int) ErrorCode.E_Chip_Invalid_Spin)]
		[InlineData((byte) ChipErrorCode.ERRORINFOTIME, (int) ErrorCode.E_Chip_Invalid_Time)]
		[InlineData((byte) ChipErrorCode.ERRORINFOTIMEOUT, (int) ErrorCode.E_Chip_Time_Expired)]
		[InlineData((byte) ChipErrorCode.ERRORINFOKEYDEAD, (int) ErrorCode.E_Chip_KeyIsDead)]
		[InlineData(0x55, (int) ErrorCode.E_Chip_UnknownErr)]
		public void EachChipErrorIsRecordedAsItsErrorCode(byte Chip, int Expected)
		{
			DataUnitSend oSend = new DataUnitSend();
			byte[] bFrame = oSend.CreateCommand(enmAppCommand.ReadMemory, enmChannelType.Diagnosis, 0, Request());
			DataUnitReceive oReceive = new DataUnitReceive();

			oReceive.ParseResponse(enmChannelType.Diagnosis, Response(bFrame, Chip));
			Assert.Equal(5, oSend.ValidateResponse(oReceive));
			Assert.Equal((ErrorCode) Expected, ErrorCodeHandler.LastError);
		}

		[Fact]
		public void ALowerAccessLevelValueIsTheHigherRight()
		{
			using (Keys oKeys = new Keys()) {
				oKeys.Plug("key", Keys.FACTORY_PIN, 1);
				CommunicationLayer oLayer = new CommunicationLayer();
				long lKey = FirstKey(oLayer);

				Assert.Equal(2, oLayer.CheckAccessLevel(lKey, enmAccessLevel.User));
				Assert.Equal(ErrorCode.E_Chip_Low_AccessRight, ErrorCodeHandler.LastError);
				Assert.Equal(0, oLayer.CheckAccessLevel(lKey, enmAccessLevel.Anonymous));
				oLayer.SetDevAccessLevel(lKey, enmAccessLevel.User);
				Assert.Equal(0, oLayer.CheckAccessLevel(lKey, enmAccessLevel.User));
			}
		}

		[Fact]
		public void AnUnknownHandleIsRefusedEverywhere()
		{
			CommunicationLayer oLayer = new CommunicationLayer();
			byte[] bResponse = new byte[KeyDefinition.HID_REPORT_FRAME + 6];

			Assert.Equal(2, oLayer.Protocol_SecExchange(42, enmAppCommand.LogOff, 0, Request(), null));
			Assert.Equal(ErrorCode.E_Protocol_HandleNotFound, ErrorCodeHandler.LastError);
			Assert.Equal(1, oLayer.KeyManager.HID_SendCommand(42, new byte[45], ref bResponse, 0));
			Assert.Equal(1, oLayer.SetDevAccessLevel(42, enmAccessLevel.User));
			ErrorCodeHandler.ErrorHandler_AddError(ErrorCode.E_Successfully);
			Assert.Equal(1, oLayer.CheckAccessLevel(42, enmAccessLevel.Anonymous));
			Assert.Equal(ErrorCode.E_Protocol_HandleNotFound, ErrorCodeHandler.LastError);
		}
	}
}
