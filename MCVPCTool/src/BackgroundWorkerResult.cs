using LANNERIO.DV.Common;

namespace MCV_PC_Tool
{
	/// <summary>
	/// The result BackgroundWorkerGetVersionDoWork hands to RunWorkerCompleted: whether the job
	/// succeeded, the data it read, the button or tab page that started it, and for the user
	/// config the AOC version that tells its structure.
	/// </summary>
	public class BackgroundWorkerResult
	{
		public bool successful;
		public object data;
		public object sender;
		public Version_t AOCVersion;
	}

	/// <summary>
	/// A status text posted through ReportProgress; error shows it in the error colour.
	/// </summary>
	public class BackgroundWorkerProgress
	{
		public string text;
		public bool error;
	}
}
