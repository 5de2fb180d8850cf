using System;
using System.Windows.Forms;

namespace MCV_PC_Tool
{
	/// <summary>
	/// Entry point of the MCV PC Tool.
	/// </summary>
	internal static class Program
	{
		[STAThread]
		private static void Main()
		{
			// The app.config paths (ConfigPath, ConfigGeneratorDefaultPath) are relative to the
			// folder of the exe, so the tool works from whatever directory it is started in.
			Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
			log4net.Config.XmlConfigurator.Configure();
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new MainForm());
		}
	}
}
