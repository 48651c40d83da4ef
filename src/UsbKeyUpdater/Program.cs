using System;
using System.Windows.Forms;

namespace UsbKeyUpdater
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.Run(new frmMain());
		}
	}
}
