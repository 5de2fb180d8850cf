// Stand-in for the AGauge library, which cannot be had here. The library declares its gauge control
// in the System.Windows.Forms namespace and also has an AGauge namespace, which the tool imports.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using UIStandIns;

namespace AGauge
{
	/// <summary>The dial's geometry: a 270 degree scale running clockwise from lower left to lower right.</summary>
	internal static class Dial
	{
		internal const float StartAngle = 135;
		internal const float SweepAngle = 270;

		/// <summary>The angle (degrees, clockwise from 3 o'clock) of a value; values off the scale stop at its ends.</summary>
		internal static double Angle(double value, double min, double max)
		{
			double part = max > min ? (value - min) / (max - min) : 0;
			return StartAngle + SweepAngle * Math.Max(0, Math.Min(1, part));
		}

		internal static PointF Point(PointF centre, float radius, double angle)
		{
			double rad = angle * Math.PI / 180;
			return new PointF(centre.X + radius * (float)Math.Cos(rad), centre.Y + radius * (float)Math.Sin(rad));
		}
	}
}

namespace System.Windows.Forms
{
	using Dial = global::AGauge.Dial;

	/// <summary>
	/// A needle gauge: a numbered dial from 0 to MaxValue, a needle at Value and Value in figures
	/// below the centre.
	/// </summary>
	public class AGauge : Control
	{
		private float maxValue = 100;
		private float value = 0;

		public AGauge()
		{
			DoubleBuffered = true;
			ResizeRedraw = true;
		}

		public float MaxValue
		{
			get { return maxValue; }
			set { maxValue = value; Invalidate(); }
		}

		public float Value
		{
			get { return value; }
			set { this.value = value; Invalidate(); }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			float radius = Math.Min(Width, Height) / 2f - 4;
			if (radius < 10)
			{
				return;
			}
			var centre = new PointF(Width / 2f, Height / 2f);
			g.FillEllipse(Brushes.WhiteSmoke, centre.X - radius, centre.Y - radius, 2 * radius, 2 * radius);
			g.DrawEllipse(Pens.DimGray, centre.X - radius, centre.Y - radius, 2 * radius, 2 * radius);
			float scale = radius - 6;
			g.DrawArc(Pens.Black, centre.X - scale, centre.Y - scale, 2 * scale, 2 * scale, Dial.StartAngle, Dial.SweepAngle);

			double lo = Math.Min(0, maxValue);
			double hi = Math.Max(0, maxValue);
			double step = 0;
			double first = lo;
			double last = hi;
			PlotDrawing.Scale(ref first, ref last, ref step, 8);
			for (int k = 0; first + k * step <= hi + step * 1e-6; k++)
			{
				double v = first + k * step;
				if (v < lo - step * 1e-6)
				{
					continue;
				}
				double angle = Dial.Angle(v, lo, hi);
				g.DrawLine(Pens.Black, Dial.Point(centre, scale, angle), Dial.Point(centre, scale - 8, angle));
				string s = PlotDrawing.Number(v, step);
				SizeF size = g.MeasureString(s, Font);
				PointF at = Dial.Point(centre, scale - 10 - Math.Max(size.Width, size.Height) / 2, angle);
				g.DrawString(s, Font, Brushes.Black, at.X - size.Width / 2, at.Y - size.Height / 2);
			}

			string figures = value.ToString("0.##");
			using (var bold = new Font(Font, FontStyle.Bold))
			{
				SizeF size = g.MeasureString(figures, bold);
				g.DrawString(figures, bold, Brushes.Black, centre.X - size.Width / 2, centre.Y + radius / 2.5f - size.Height / 2);
			}
			using (var needle = new Pen(Color.Red, 3))
			{
				needle.EndCap = LineCap.Round;
				g.DrawLine(needle, centre, Dial.Point(centre, scale - 12, Dial.Angle(value, lo, hi)));
			}
			g.FillEllipse(Brushes.DimGray, centre.X - 5, centre.Y - 5, 10, 10);
		}
	}
}
