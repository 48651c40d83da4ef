using System;
using System.Collections.Generic;
using System.Text;
using Solnolor.Net.Communication;
using Solnolor.Net.Definition;

namespace MD.Unikeys
{
	/// <summary>
	/// The SolnoLor USB license keys plugged in, over Solnolor.Net.
	/// </summary>
	static class Dongles
	{
		static CommunicationLayer m_oCommunication = new CommunicationLayer();

		/// <summary>
		/// The keys plugged in now; the devices found by the call before are released.
		/// </summary>
		public static Dongle[] FindKeys()
		{
			long[] lHandles;

			m_oCommunication.KeyManager.HID_ReleaseAllDevs();
			long lCount = m_oCommunication.KeyManager.HID_EnumTheHIDDevs(KeyDefinition.KEY_VENDER_ID, KeyDefinition.KEY_Product_ID, out lHandles);

			Dongle[] oDongles = new Dongle[lCount];
			for (long l = 0; l < lCount; l++) {
				oDongles[l] = new Dongle(m_oCommunication, lHandles[l]);
			}
			return oDongles;
		}
	}

	class Dongle
	{
		CommunicationLayer m_oCommunication;
		long m_lHandle;

		public Dongle(CommunicationLayer oCommunication, long lHandle)
		{
			m_oCommunication = oCommunication;
			m_lHandle = lHandle;
		}

		/// <summary>
		/// The key's hardware ID, 0 when it can't be read. Readable before any logon.
		/// </summary>
		public long HardwareID
		{
			get
			{
				byte[] bID = ReadMemory(KeyDefinition.SolnoLorIDAddr, 4, enmAccessLevel.Anonymous);
				return bID == null ? 0 : BitConverter.ToUInt32(bID, 0);
			}
		}

		/// <summary>
		/// Logs on with the key's pin, four 16-bit passwords. 0 = success.
		/// </summary>
		public long Logon(int Password1, int Password2, int Password3, int Password4)
		{
			int[] lPasswords = { Password1, Password2, Password3, Password4 };
			byte[] bData = new byte[KeyDefinition.HID_REPORT_FRAME];

			for (int l = 0; l < KeyDefinition.KEY_UPIN_LENGTH / 2; l++) {
				BitConverter.GetBytes((ushort) lPasswords[l]).CopyTo(bData, l * 2);
			}

			long lResult = m_oCommunication.Protocol_SecExchange(m_lHandle, enmAppCommand.Logon, 0, bData, null);
			m_oCommunication.SetDevAccessLevel(m_lHandle, lResult == 0 ? enmAccessLevel.User : enmAccessLevel.Anonymous);
			return lResult;
		}

		public void LogOff()
		{
			m_oCommunication.Protocol_SecExchange(m_lHandle, enmAppCommand.LogOff, 0, new byte[KeyDefinition.HID_REPORT_FRAME], null);
			m_oCommunication.SetDevAccessLevel(m_lHandle, enmAccessLevel.Anonymous);
		}

		/// <summary>
		/// Reads the key's memory, at most MAX_STORAGE_SIZE bytes a command; null when it fails.
		/// </summary>
		internal byte[] ReadMemory(int lAddress, int lLength, enmAccessLevel lLevel)
		{
			byte[] bResult = new byte[lLength];

			if (m_oCommunication.CheckAccessLevel(m_lHandle, lLevel) != 0) { return null; }

			for (int lDone = 0; lDone < lLength; lDone += KeyDefinition.MAX_STORAGE_SIZE) {
				int lChunk = Math.Min(KeyDefinition.MAX_STORAGE_SIZE, lLength - lDone);
				byte[] bData = MemoryCommand(lAddress + lDone, lChunk);
				byte[] bAnswer = new byte[KeyDefinition.HID_REPORT_FRAME];

				if (m_oCommunication.Protocol_SecExchange(m_lHandle, enmAppCommand.ReadMemory, 0, bData, bAnswer) != 0) { return null; }
				Array.Copy(bAnswer, 0, bResult, lDone, lChunk);
			}
			return bResult;
		}

		/// <summary>
		/// Writes the key's memory, at most MAX_STORAGE_SIZE bytes a command; 0 = success.
		/// </summary>
		internal long WriteMemory(int lAddress, byte[] bBytes)
		{
			long lResult = m_oCommunication.CheckAccessLevel(m_lHandle, enmAccessLevel.User);

			for (int lDone = 0; lDone < bBytes.Length && lResult == 0; lDone += KeyDefinition.MAX_STORAGE_SIZE) {
				int lChunk = Math.Min(KeyDefinition.MAX_STORAGE_SIZE, bBytes.Length - lDone);
				byte[] bData = MemoryCommand(lAddress + lDone, lChunk);

				Array.Copy(bBytes, lDone, bData, 3, lChunk);
				lResult = m_oCommunication.Protocol_SecExchange(m_lHandle, enmAppCommand.WriteMemory, 0, bData, null);
			}
			return lResult;
		}

		static byte[] MemoryCommand(int lAddress, int lLength)
		{
			byte[] bData = new byte[KeyDefinition.HID_REPORT_FRAME];

			BitConverter.GetBytes((ushort) lAddress).CopyTo(bData, 0);
			bData[2] = (byte) lLength;
			return bData;
		}
	}

	/// <summary>
	/// The password list kept in the key's memory: from address 0 up to the hardware ID, the passwords
	/// as UTF-8 text, one a line, ended by a 0 byte.
	/// </summary>
	static class RegEncrypt
	{
		const int PASSWORDS_SIZE = KeyDefinition.SolnoLorIDAddr;

		public static string[] SolnolorPasswords(ref Dongle oDongle)
		{
			List<byte> bText = new List<byte>();

			for (int lAddress = 0; lAddress < PASSWORDS_SIZE; lAddress += KeyDefinition.MAX_STORAGE_SIZE) {
				byte[] bBlock = oDongle.ReadMemory(lAddress, KeyDefinition.MAX_STORAGE_SIZE, enmAccessLevel.User);

				if (bBlock == null) { return new string[0]; }
				bText.AddRange(bBlock);
				if (Array.IndexOf(bBlock, (byte) 0) >= 0) { break; }
			}
			int lEnd = bText.IndexOf(0);
			if (lEnd >= 0) { bText.RemoveRange(lEnd, bText.Count - lEnd); }
			if (bText.Count == 0) { return new string[0]; }
			return Encoding.UTF8.GetString(bText.ToArray()).Split('\n');
		}

		/// <summary>
		/// Stores the list in the key; with Append, after the passwords it holds. 0 = success.
		/// </summary>
		public static long SolnolorWritePasswords(Dongle oDongle, string[] Passwords, bool Append)
		{
			List<string> sPasswords = new List<string>();

			if (Append) { sPasswords.AddRange(SolnolorPasswords(ref oDongle)); }
			sPasswords.AddRange(Passwords);

			byte[] bText = Encoding.UTF8.GetBytes(string.Join("\n", sPasswords) + "\0");
			if (bText.Length > PASSWORDS_SIZE) { return 1; }
			return oDongle.WriteMemory(0, bText);
		}
	}
}
