namespace MCV_PC_Tool
{
	/// <summary>
	/// One of the eight lines of the Operate graph: the line of one quantity and the Y axis, left
	/// or right as its _graphYAxis_1/_graphYAxis_2 radio buttons choose, it is drawn against.
	/// </summary>
	public struct OperateLinePlotStruct
	{
		public NPlot.LinePlot LinePlot;
		public NPlot.Windows.PlotSurface2D.YAxisPosition YAxis;
	}
}
