// Helper of the UI stand-ins in this project (it stands in for nothing itself): axis scaling, tick
// labels and line drawing, shared by the NPlot, AGauge and chart stand-ins.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace UIStandIns
{
	internal static class PlotDrawing
	{
		/// <summary>Tick steps of a time axis, in seconds.</summary>
		private static readonly double[] timeSteps = { 1, 2, 5, 10, 15, 30, 60, 120, 300, 600, 900, 1800, 3600, 7200, 21600, 43200, 86400 };

		/// <summary>
		/// Chooses the tick step if it is 0 or less: 1, 2 or 5 times a power of ten (for time in
		/// seconds from 1 s on: whole seconds, minutes or hours), giving about <paramref name="ticks"/>
		/// ticks. Widen extends lo..hi to whole steps. No data (lo above hi) gives 0..1, a single value
		/// a range around it (a single instant one second each side).
		/// </summary>
		internal static void Scale(ref double lo, ref double hi, ref double step, int ticks, bool widen = true, bool time = false)
		{
			if (lo > hi)
			{
				lo = 0;
				hi = 1;
			}
			if (hi == lo)
			{
				double d = lo == 0 || time ? 1 : Math.Abs(lo) * 0.1;
				lo -= d;
				hi += d;
			}
			if (!(step > 0))
			{
				double raw = (hi - lo) / Math.Max(ticks, 1);
				double power = Math.Pow(10, Math.Floor(Math.Log10(raw)));
				double n = raw / power;
				step = (n <= 1 ? 1 : n <= 2 ? 2 : n <= 5 ? 5 : 10) * power;
				if (time && raw > 1)
				{
					step = Array.Find(timeSteps, t => t >= raw);
					step = step > 0 ? step : Math.Ceiling(raw / 86400) * 86400;
				}
			}
			if (widen)
			{
				lo = Math.Floor(lo / step + 1e-9) * step;
				hi = Math.Ceiling(hi / step - 1e-9) * step;
			}
		}

		internal static void MinMax(IList<double> values, int count, ref double lo, ref double hi)
		{
			for (int i = 0; i < count; i++)
			{
				lo = Math.Min(lo, values[i]);
				hi = Math.Max(hi, values[i]);
			}
		}

		internal static float Map(double v, double lo, double hi, float from, float to)
		{
			return (float)(from + (v - lo) / (hi - lo) * (to - from));
		}

		internal static string Number(double v, double step)
		{
			return (Math.Abs(v) < step * 1e-6 ? 0 : v).ToString("G4");
		}

		/// <summary>Ticks, labels and grid lines of an X axis below r.</summary>
		internal static void XTicks(Graphics g, Font font, Rectangle r, double lo, double hi, double step, Func<double, string> label)
		{
			float free = float.MinValue;
			double first = Math.Ceiling(lo / step - 1e-6) * step;
			for (int k = 0; first + k * step <= hi + step * 1e-6; k++)
			{
				double v = first + k * step;
				float x = Map(v, lo, hi, r.Left, r.Right);
				g.DrawLine(Pens.Gainsboro, x, r.Top, x, r.Bottom);
				g.DrawLine(Pens.Black, x, r.Bottom, x, r.Bottom + 4);
				string s = label(v);
				SizeF size = g.MeasureString(s, font);
				// Labels that would overlap the previous one are left out.
				if (x - size.Width / 2 > free)
				{
					g.DrawString(s, font, Brushes.Black, x - size.Width / 2, r.Bottom + 4);
					free = x + size.Width / 2 + 4;
				}
			}
		}

		/// <summary>Ticks and labels of a Y axis left (or right) of r, with grid lines if asked.</summary>
		internal static void YTicks(Graphics g, Font font, Rectangle r, double lo, double hi, double step, bool right, bool grid, Func<double, string> label)
		{
			float free = float.MaxValue;
			double first = Math.Ceiling(lo / step - 1e-6) * step;
			for (int k = 0; first + k * step <= hi + step * 1e-6; k++)
			{
				double v = first + k * step;
				float y = Map(v, lo, hi, r.Bottom, r.Top);
				if (grid)
				{
					g.DrawLine(Pens.Gainsboro, r.Left, y, r.Right, y);
				}
				g.DrawLine(Pens.Black, right ? r.Right : r.Left - 4, y, right ? r.Right + 4 : r.Left, y);
				string s = label(v);
				SizeF size = g.MeasureString(s, font);
				if (y + size.Height / 2 < free)
				{
					g.DrawString(s, font, Brushes.Black, right ? r.Right + 5 : r.Left - 5 - size.Width, y - size.Height / 2);
					free = y - size.Height / 2;
				}
			}
		}

		/// <summary>The line through the first count points, scaled into r and clipped to it.</summary>
		internal static void Line(Graphics g, Pen pen, Rectangle r, IList<double> xs, IList<double> ys, int count, double xlo, double xhi, double ylo, double yhi)
		{
			var points = new PointF[count];
			for (int i = 0; i < count; i++)
			{
				points[i] = new PointF(Map(xs[i], xlo, xhi, r.Left, r.Right), Map(ys[i], ylo, yhi, r.Bottom, r.Top));
			}
			g.SetClip(r);
			if (count > 1)
			{
				g.DrawLines(pen, points);
			}
			else if (count == 1)
			{
				using (var brush = new SolidBrush(pen.Color))
				{
					g.FillEllipse(brush, points[0].X - 2, points[0].Y - 2, 4, 4);
				}
			}
			g.ResetClip();
		}
	}
}
