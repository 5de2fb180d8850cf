namespace MCV_PC_Tool
{
	/// <summary>
	/// One of the eight lines of the Operate graph: the line of one quantity, drawn against the Y
	/// axis its _graphYAxis_1/_graphYAxis_2 radio buttons choose.
	/// </summary>
	public struct OperateLinePlotStruct
	{
		public NPlot.LinePlot LinePlot;
	}
}
