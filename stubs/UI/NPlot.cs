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
	/// numbers or DateTime; without AbscissaData the x values are 0, 1, 2... The data is read each
	/// time the surface paints, so a Refresh() shows the current content of the lists.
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
	/// A control that draws its line plots against a bottom or top X axis and a left or right Y
	/// axis, each axis scaled to the data of the plots on it. It paints the plots' current data
	/// whenever it is refreshed or invalidated.
	/// </summary>
	public class PlotSurface2D : Control
	{
		public enum XAxisPosition
		{
			Top,
			Bottom
		}

		public enum YAxisPosition
		{
			Left,
			Right
		}

		private readonly List<LinePlot> plots = new List<LinePlot>();
		private readonly List<XAxisPosition> xPositions = new List<XAxisPosition>();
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
			xPositions.Clear();
			yPositions.Clear();
		}

		public void Add(LinePlot plot, XAxisPosition xp, YAxisPosition yp)
		{
			plots.Add(plot);
			xPositions.Add(xp);
			yPositions.Add(yp);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			// Axes: 0 bottom, 1 top, 2 left, 3 right.
			var lo = new double[] { double.MaxValue, double.MaxValue, double.MaxValue, double.MaxValue };
			var hi = new double[] { double.MinValue, double.MinValue, double.MinValue, double.MinValue };
			var step = new double[4];
			var used = new bool[4];
			var time = new bool[2];
			var xs = new List<double>[plots.Count];
			var ys = new List<double>[plots.Count];
			var counts = new int[plots.Count];
			for (int i = 0; i < plots.Count; i++)
			{
				int x = xPositions[i] == XAxisPosition.Bottom ? 0 : 1;
				int y = yPositions[i] == YAxisPosition.Left ? 2 : 3;
				bool notTime = false;
				ys[i] = LinePlot.Values(plots[i].OrdinateData, ref notTime);
				xs[i] = LinePlot.Values(plots[i].AbscissaData, ref time[x]);
				if (plots[i].AbscissaData == null)
				{
					for (int k = 0; k < ys[i].Count; k++)
					{
						xs[i].Add(k);
					}
				}
				counts[i] = Math.Min(xs[i].Count, ys[i].Count);
				PlotDrawing.MinMax(xs[i], counts[i], ref lo[x], ref hi[x]);
				PlotDrawing.MinMax(ys[i], counts[i], ref lo[y], ref hi[y]);
				used[x] = used[y] = true;
			}
			// The bottom and left axes are drawn even without plots.
			used[0] |= !used[1];
			used[2] |= !used[3];

			float text = Font.GetHeight(g);
			float titleHeight = string.IsNullOrEmpty(Title) ? 0 : text + 4;
			int top = (int)(titleHeight + (used[1] ? text + 8 : 0)) + 8;
			int bottom = (int)text + 10;
			int left = used[2] ? 60 : 12;
			int right = used[3] ? 60 : 16;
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
			for (int a = 0; a < 4; a++)
			{
				if (used[a])
				{
					// X axes span exactly their data; Y axes widen to whole ticks.
					PlotDrawing.Scale(ref lo[a], ref hi[a], ref step[a], a < 2 ? Math.Max(r.Width / 90, 2) : Math.Max(r.Height / 40, 2), a >= 2, a < 2 && time[a]);
				}
			}
			for (int a = 0; a < 4; a++)
			{
				if (!used[a])
				{
					continue;
				}
				double s = step[a];
				Func<double, string> label = v => PlotDrawing.Number(v, s);
				if (a < 2 && time[a])
				{
					label = v => new DateTime((long)Math.Round(v * 1000) * TimeSpan.TicksPerMillisecond).ToString(s < 1 ? "HH:mm:ss.f" : "HH:mm:ss");
				}
				// Grid lines come from the bottom axis (else the top) and the left axis (else the right).
				if (a < 2)
				{
					PlotDrawing.XTicks(g, Font, r, lo[a], hi[a], s, a == 1, a == 0 || !used[0], label);
				}
				else
				{
					PlotDrawing.YTicks(g, Font, r, lo[a], hi[a], s, a == 3, a == 2 || !used[2], label);
				}
			}
			g.DrawRectangle(Pens.Black, r);
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			for (int i = 0; i < plots.Count; i++)
			{
				int x = xPositions[i] == XAxisPosition.Bottom ? 0 : 1;
				int y = yPositions[i] == YAxisPosition.Left ? 2 : 3;
				using (var pen = new Pen(plots[i].Color))
				{
					PlotDrawing.Line(g, pen, r, xs[i], ys[i], counts[i], lo[x], hi[x], lo[y], hi[y]);
				}
			}
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
			Legend?.Draw(g, Font, r, plots);
		}
	}
}
