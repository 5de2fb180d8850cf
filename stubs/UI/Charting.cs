// Stand-in for the chart types of System.Windows.Forms.DataVisualization.Charting. Mono ships that
// assembly without implementing it (adding a chart area or a series throws), so these types take
// its place in the same namespace: a chart that draws line series in its chart areas.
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
	/// A chart: each chart area takes an equal horizontal band of the control and draws the series
	/// that name it (a series without a chart area name goes to the first area). It repaints when
	/// areas, series or points are added or the collections cleared.
	/// </summary>
	public class Chart : Control, ISupportInitialize
	{
		private bool initializing;

		public Chart()
		{
			DoubleBuffered = true;
			ResizeRedraw = true;
			BackColor = Color.White;
			ChartAreas = new ChartAreaCollection(this);
			Series = new SeriesCollection(this);
		}

		public ChartAreaCollection ChartAreas { get; }
		public SeriesCollection Series { get; }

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
			int text = (int)Font.GetHeight(g);
			for (int a = 0; a < ChartAreas.Count; a++)
			{
				ChartArea area = ChartAreas[a];
				int bandTop = Height * a / ChartAreas.Count;
				int bandHeight = Height * (a + 1) / ChartAreas.Count - bandTop;
				var r = new Rectangle(60, bandTop + text / 2 + 6, Width - 80, bandHeight - 2 * text - 14);
				if (r.Width < 10 || r.Height < 10)
				{
					continue;
				}
				List<Series> series = Series.Where(s => s.ChartArea == area.Name || (string.IsNullOrEmpty(s.ChartArea) && a == 0)).ToList();
				var xs = new List<double>[series.Count];
				double xlo = double.MaxValue, xhi = double.MinValue;
				// The Y axis starts from zero, as the chart's does by default.
				double ylo = 0, yhi = 0;
				for (int i = 0; i < series.Count; i++)
				{
					DataPointCollection points = series[i].Points;
					xs[i] = series[i].IsXValueIndexed ? Enumerable.Range(1, points.Y.Count).Select(k => (double)k).ToList() : points.X;
					PlotDrawing.MinMax(xs[i], xs[i].Count, ref xlo, ref xhi);
					PlotDrawing.MinMax(points.Y, points.Y.Count, ref ylo, ref yhi);
				}
				if (xlo > xhi)
				{
					yhi = 1;
				}
				double xstep = area.AxisX.Interval;
				double ystep = area.AxisY.Interval;
				PlotDrawing.Scale(ref xlo, ref xhi, ref xstep, Math.Max(r.Width / 80, 2));
				PlotDrawing.Scale(ref ylo, ref yhi, ref ystep, Math.Max(r.Height / 35, 2));
				PlotDrawing.XTicks(g, Font, r, xlo, xhi, xstep, false, true, v => PlotDrawing.Number(v, xstep));
				PlotDrawing.YTicks(g, Font, r, ylo, yhi, ystep, false, true, v => PlotDrawing.Number(v, ystep));
				g.DrawRectangle(Pens.Black, r);
				g.SmoothingMode = SmoothingMode.AntiAlias;
				for (int i = 0; i < series.Count; i++)
				{
					using (var pen = new Pen(series[i].Color.IsEmpty ? Color.SteelBlue : series[i].Color, 2))
					{
						PlotDrawing.Line(g, pen, r, xs[i], series[i].Points.Y, xs[i].Count, xlo, xhi, ylo, yhi);
					}
				}
				g.SmoothingMode = SmoothingMode.Default;
			}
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

	public class ChartAreaCollection : ChartNamedElementCollection<ChartArea>
	{
		internal ChartAreaCollection(Chart chart) : base(chart)
		{
		}
	}

	public class SeriesCollection : ChartNamedElementCollection<Series>
	{
		internal SeriesCollection(Chart chart) : base(chart)
		{
		}
	}

	/// <summary>A plot area with its X and Y axes.</summary>
	public class ChartArea : ChartNamedElement
	{
		public Axis AxisX { get; } = new Axis();
		public Axis AxisY { get; } = new Axis();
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
		/// <summary>The name of the chart area that draws the series; empty means the first.</summary>
		public string ChartArea { get; set; } = "";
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
