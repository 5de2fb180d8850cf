// Stand-in for the LANNERIO.Forms controls library, which cannot be had here: the application's
// theme colours, a blinking LED and a label whose text runs vertically.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace LANNERIO.Forms
{
	/// <summary>The application's theme colours.</summary>
	public static class ApplicationLookAndFeel
	{
		/// <summary>Status text that reports an error.</summary>
		public static Color FontRed { get; } = Color.Red;
		/// <summary>Normal status text.</summary>
		public static Color FontWhite { get; } = Color.White;
		/// <summary>The normal background of an editable value, as the grid's editable cell style has it.</summary>
		public static Color TextBoxBackGround { get; } = Color.White;
	}

	/// <summary>
	/// A round LED. While Active it blinks red (on and off every half second); otherwise it is dark.
	/// </summary>
	public class FlashLed : Control
	{
		private readonly Timer timer = new Timer { Interval = 500 };
		private bool active;
		private bool lit;

		public FlashLed()
		{
			DoubleBuffered = true;
			ResizeRedraw = true;
			timer.Tick += (sender, e) =>
			{
				lit = !lit;
				Invalidate();
			};
		}

		public bool Active
		{
			get { return active; }
			set
			{
				active = value;
				lit = value;
				timer.Enabled = value;
				Invalidate();
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			int size = Math.Min(Height, Width) - 4;
			if (size < 2)
			{
				return;
			}
			var led = new Rectangle(2, (Height - size) / 2, size, size);
			g.SmoothingMode = SmoothingMode.AntiAlias;
			using (var brush = new SolidBrush(lit ? Color.Red : Color.FromArgb(63, 0, 0)))
			{
				g.FillEllipse(brush, led);
			}
			g.DrawEllipse(Pens.DimGray, led);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				timer.Dispose();
			}
			base.Dispose(disposing);
		}
	}

	/// <summary>A label whose Text runs from bottom to top, centred in the control.</summary>
	public class VerticalLabel : Control
	{
		public VerticalLabel()
		{
			DoubleBuffered = true;
			ResizeRedraw = true;
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			g.TranslateTransform(0, Height);
			g.RotateTransform(-90);
			using (var brush = new SolidBrush(ForeColor))
			using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
			{
				g.DrawString(Text, Font, brush, new RectangleF(0, 0, Height, Width), format);
			}
			g.ResetTransform();
		}
	}
}
