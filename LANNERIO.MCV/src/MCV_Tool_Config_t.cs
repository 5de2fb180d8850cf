using System;

namespace LANNERIO.MCV
{
	/// <summary>
	/// The tool's settings, saved as ToolConfig.xml with XmlSerializer.
	/// </summary>
	[Serializable]
	public class MCV_Tool_Config_t
	{
		/// <summary>
		/// A field, not a property, so callers can set its members in place
		/// (config.Port.ModBusID = ...).
		/// </summary>
		public PortSetting_t Port;
	}
}
