// Stand-in for the NPlot plotting library (namespaces NPlot and NPlot.Windows), which cannot be had
// here. It has only what the Operate tab's graph needs: line plots of time series, each on the left
// or the right Y axis, with a legend and a title.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using UIStandIns;

namespace NPlot
{
	/// <summary>
	/// A line through the points (AbscissaData[i], OrdinateData[i]). Both take an IList or array of
	/// numbers or DateTime. The data is read each time the surface paints, so a Refresh() shows the
	/// current content of the lists.
	/// </summary>
	public class LinePlot
	{
		public object OrdinateData { get; set; }
		public object AbscissaData { get; set; }
		public Color Color { get; set; } = Color.Black;
		/// <summary>The name shown in the legend.</summary>
		public string Label { get; set; } = "";

		/// <summary>The values as doubles; DateTime as seconds, which sets time.</summary>
		internal static List<double> Values(object data, ref bool time)
		{
			var values = new List<double>();
			if (data is IEnumerable items)
			{
				foreach (object item in items)
				{
					if (item is DateTime t)
					{
						values.Add(t.Ticks / (double)TimeSpan.TicksPerSecond);
						time = true;
					}
					else
					{
						values.Add(Convert.ToDouble(item, CultureInfo.InvariantCulture));
					}
				}
			}
			return values;
		}
	}

	/// <summary>The box in the plot's upper left corner that names each labelled line in its colour.</summary>
	public class Legend
	{
		internal void Draw(Graphics g, Font font, Rectangle area, IList<LinePlot> plots)
		{
			var labelled = new List<LinePlot>();
			float width = 0;
			foreach (LinePlot plot in plots)
			{
				if (!string.IsNullOrEmpty(plot.Label))
				{
					labelled.Add(plot);
					width = Math.Max(width, g.MeasureString(plot.Label, font).Width);
				}
			}
			if (labelled.Count == 0)
			{
				return;
			}
			float line = font.GetHeight(g) + 2;
			var box = new RectangleF(area.Left + 6, area.Top + 6, width + 34, line * labelled.Count + 6);
			g.FillRectangle(Brushes.White, box);
			g.DrawRectangle(Pens.Black, box.X, box.Y, box.Width, box.Height);
			for (int i = 0; i < labelled.Count; i++)
			{
				float y = box.Top + 3 + i * line;
				using (var pen = new Pen(labelled[i].Color, 2))
				{
					g.DrawLine(pen, box.Left + 5, y + line / 2, box.Left + 27, y + line / 2);
				}
				g.DrawString(labelled[i].Label, font, Brushes.Black, box.Left + 31, y);
			}
		}
	}
}

namespace NPlot.Windows
{
	/// <summary>
	/// A control that draws its line plots against the bottom X axis and a left or right Y axis,
	/// each axis scaled to the data of the plots on it. It paints the plots' current data whenever
	/// it is refreshed or invalidated.
	/// </summary>
	public class PlotSurface2D : Control
	{
		public enum XAxisPosition
		{
			Bottom
		}

		public enum YAxisPosition
		{
			Left,
			Right
		}

		private readonly List<LinePlot> plots = new List<LinePlot>();
		private readonly List<YAxisPosition> yPositions = new List<YAxisPosition>();

		public PlotSurface2D()
		{
			DoubleBuffered = true;
			ResizeRedraw = true;
			BackColor = Color.White;
		}

		public string Title { get; set; } = "";
		/// <summary>Drawn when set; null draws no legend.</summary>
		public Legend Legend { get; set; }

		/// <summary>Removes all plots (Title and Legend stay).</summary>
		public void Clear()
		{
			plots.Clear();
			yPositions.Clear();
		}

		public void Add(LinePlot plot, XAxisPosition xp, YAxisPosition yp)
		{
			plots.Add(plot);
			yPositions.Add(yp);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			// Axes: 0 bottom, 1 left, 2 right.
			var lo = new double[] { double.MaxValue, double.MaxValue, double.MaxValue };
			var hi = new double[] { double.MinValue, double.MinValue, double.MinValue };
			var step = new double[3];
			var used = new bool[3];
			bool time = false;
			var xs = new List<double>[plots.Count];
			var ys = new List<double>[plots.Count];
			var counts = new int[plots.Count];
			for (int i = 0; i < plots.Count; i++)
			{
				int y = yPositions[i] == YAxisPosition.Left ? 1 : 2;
				bool yTime = false;
				ys[i] = LinePlot.Values(plots[i].OrdinateData, ref yTime);
				xs[i] = LinePlot.Values(plots[i].AbscissaData, ref time);
				counts[i] = Math.Min(xs[i].Count, ys[i].Count);
				PlotDrawing.MinMax(xs[i], counts[i], ref lo[0], ref hi[0]);
				PlotDrawing.MinMax(ys[i], counts[i], ref lo[y], ref hi[y]);
				used[y] = true;
			}
			// The bottom and left axes are drawn even without plots.
			used[0] = true;
			used[1] |= !used[2];

			float textHeight = Font.GetHeight(g);
			float titleHeight = string.IsNullOrEmpty(Title) ? 0 : textHeight + 4;
			int top = (int)titleHeight + 8;
			int bottom = (int)textHeight + 10;
			int left = used[1] ? 60 : 12;
			int right = used[2] ? 60 : 16;
			var r = new Rectangle(left, top, Width - left - right, Height - top - bottom);
			if (r.Width < 10 || r.Height < 10)
			{
				return;
			}
			if (titleHeight > 0)
			{
				SizeF size = g.MeasureString(Title, Font);
				g.DrawString(Title, Font, Brushes.Black, (Width - size.Width) / 2, 4);
			}
			for (int a = 0; a < 3; a++)
			{
				if (used[a])
				{
					// The X axis spans exactly its data; Y axes widen to whole ticks.
					PlotDrawing.Scale(ref lo[a], ref hi[a], ref step[a], a == 0 ? Math.Max(r.Width / 90, 2) : Math.Max(r.Height / 40, 2), a > 0, a == 0 && time);
				}
			}
			double xstep = step[0];
			Func<double, string> xlabel = v => PlotDrawing.Number(v, xstep);
			if (time)
			{
				xlabel = v => new DateTime((long)Math.Round(v * 1000) * TimeSpan.TicksPerMillisecond).ToString(xstep < 1 ? "HH:mm:ss.f" : "HH:mm:ss");
			}
			PlotDrawing.XTicks(g, Font, r, lo[0], hi[0], xstep, xlabel);
			for (int a = 1; a < 3; a++)
			{
				if (used[a])
				{
					double s = step[a];
					// Grid lines come from the left axis (else the right).
					PlotDrawing.YTicks(g, Font, r, lo[a], hi[a], s, a == 2, a == 1 || !used[1], v => PlotDrawing.Number(v, s));
				}
			}
			g.DrawRectangle(Pens.Black, r);
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			for (int i = 0; i < plots.Count; i++)
			{
				int y = yPositions[i] == YAxisPosition.Left ? 1 : 2;
				using (var pen = new Pen(plots[i].Color))
				{
					PlotDrawing.Line(g, pen, r, xs[i], ys[i], counts[i], lo[0], hi[0], lo[y], hi[y]);
				}
			}
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
			Legend?.Draw(g, Font, r, plots);
		}
	}
}
