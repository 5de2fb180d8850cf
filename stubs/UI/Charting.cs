// Stand-in for the chart types of System.Windows.Forms.DataVisualization.Charting. Mono ships that
// assembly without implementing it (adding a chart area or a series throws), so these types take
// its place in the same namespace: a chart that draws line series in its chart area.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using UIStandIns;

namespace System.Windows.Forms.DataVisualization.Charting
{
	/// <summary>
	/// A chart that draws all its series in its first chart area, which fills the control. It
	/// repaints when areas, series or points are added or the collections cleared.
	/// </summary>
	public class Chart : Control, ISupportInitialize
	{
		private bool initializing;

		public Chart()
		{
			DoubleBuffered = true;
			ResizeRedraw = true;
			BackColor = Color.White;
			ChartAreas = new ChartNamedElementCollection<ChartArea>(this);
			Series = new ChartNamedElementCollection<Series>(this);
		}

		public ChartNamedElementCollection<ChartArea> ChartAreas { get; }
		public ChartNamedElementCollection<Series> Series { get; }

		public void BeginInit()
		{
			initializing = true;
		}

		public void EndInit()
		{
			initializing = false;
			Invalidate();
		}

		internal void Changed()
		{
			if (!initializing)
			{
				Invalidate();
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			int textHeight = (int)Font.GetHeight(g);
			var r = new Rectangle(60, textHeight / 2 + 6, Width - 80, Height - 2 * textHeight - 14);
			if (ChartAreas.Count == 0 || r.Width < 10 || r.Height < 10)
			{
				return;
			}
			var xs = new List<double>[Series.Count];
			double xlo = double.MaxValue, xhi = double.MinValue;
			// The Y axis starts from zero, as the chart's does by default.
			double ylo = 0, yhi = 0;
			for (int i = 0; i < Series.Count; i++)
			{
				DataPointCollection points = Series[i].Points;
				xs[i] = Series[i].IsXValueIndexed ? Enumerable.Range(1, points.Y.Count).Select(k => (double)k).ToList() : points.X;
				PlotDrawing.MinMax(xs[i], xs[i].Count, ref xlo, ref xhi);
				PlotDrawing.MinMax(points.Y, points.Y.Count, ref ylo, ref yhi);
			}
			if (xlo > xhi)
			{
				yhi = 1;
			}
			double xstep = ChartAreas[0].AxisX.Interval;
			double ystep = 0;
			PlotDrawing.Scale(ref xlo, ref xhi, ref xstep, Math.Max(r.Width / 80, 2));
			PlotDrawing.Scale(ref ylo, ref yhi, ref ystep, Math.Max(r.Height / 35, 2));
			PlotDrawing.XTicks(g, Font, r, xlo, xhi, xstep, v => PlotDrawing.Number(v, xstep));
			PlotDrawing.YTicks(g, Font, r, ylo, yhi, ystep, false, true, v => PlotDrawing.Number(v, ystep));
			g.DrawRectangle(Pens.Black, r);
			g.SmoothingMode = SmoothingMode.AntiAlias;
			for (int i = 0; i < Series.Count; i++)
			{
				using (var pen = new Pen(Series[i].Color.IsEmpty ? Color.SteelBlue : Series[i].Color, 2))
				{
					PlotDrawing.Line(g, pen, r, xs[i], Series[i].Points.Y, xs[i].Count, xlo, xhi, ylo, yhi);
				}
			}
			g.SmoothingMode = SmoothingMode.Default;
		}
	}

	/// <summary>The base of the chart's named parts, which the collections find by Name.</summary>
	public abstract class ChartNamedElement
	{
		public string Name { get; set; } = "";
		internal Chart Chart { get; set; }
	}

	/// <summary>A list of chart parts that also finds a part by its name and repaints its chart when parts are added or cleared.</summary>
	public class ChartNamedElementCollection<T> : Collection<T> where T : ChartNamedElement
	{
		private readonly Chart chart;

		internal ChartNamedElementCollection(Chart chart)
		{
			this.chart = chart;
		}

		/// <summary>The part of that name; ArgumentException if there is none.</summary>
		public T this[string name]
		{
			get
			{
				T item = this.FirstOrDefault(i => i.Name == name);
				if (item == null)
				{
					throw new ArgumentException("No chart element named '" + name + "'.", nameof(name));
				}
				return item;
			}
		}

		protected override void InsertItem(int index, T item)
		{
			item.Chart = chart;
			base.InsertItem(index, item);
			chart.Changed();
		}

		protected override void ClearItems()
		{
			base.ClearItems();
			chart.Changed();
		}
	}

	/// <summary>A plot area with its X axis.</summary>
	public class ChartArea : ChartNamedElement
	{
		public Axis AxisX { get; } = new Axis();
	}

	public class Axis
	{
		/// <summary>The distance between ticks, labels and grid lines; 0 chooses it from the data.</summary>
		public double Interval { get; set; }
	}

	public enum SeriesChartType
	{
		Line
	}

	/// <summary>A data series; only lines are drawn.</summary>
	public class Series : ChartNamedElement
	{
		public Series()
		{
			Points = new DataPointCollection(this);
		}

		public Color Color { get; set; }
		/// <summary>True places the points 1, 2, 3... along X whatever their X values.</summary>
		public bool IsXValueIndexed { get; set; }
		public SeriesChartType ChartType { get; set; } = SeriesChartType.Line;
		public DataPointCollection Points { get; }
	}

	/// <summary>The points of a series.</summary>
	public class DataPointCollection
	{
		private readonly Series series;
		internal readonly List<double> X = new List<double>();
		internal readonly List<double> Y = new List<double>();

		internal DataPointCollection(Series series)
		{
			this.series = series;
		}

		/// <summary>Adds the point (x, y) and returns its index.</summary>
		public int AddXY(double xValue, double yValue)
		{
			X.Add(xValue);
			Y.Add(yValue);
			series.Chart?.Changed();
			return X.Count - 1;
		}
	}
}
