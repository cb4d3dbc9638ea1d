// Stand-in for OpenNETCF.Drawing.GraphicsEx and PenEx (OpenNETCF Smart Device Framework), the
// GDI drawing the Compact Framework lacks; here it draws through System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace OpenNETCF.Drawing
{
	public class PenEx
	{
		internal readonly Pen Pen;

		public PenEx(Color color)
		{
			Pen = new Pen(color);
		}
	}

	public class GraphicsEx : IDisposable
	{
		private readonly Graphics graphics;

		private GraphicsEx(Graphics graphics)
		{
			this.graphics = graphics;
		}

		public static GraphicsEx FromHdc(IntPtr hdc)
		{
			return new GraphicsEx(Graphics.FromHdc(hdc));
		}

		public static GraphicsEx FromControl(Control control)
		{
			return new GraphicsEx(control.CreateGraphics());
		}

		/// <summary>As GDI's RoundRect: size is the width and height of the corner ellipse.</summary>
		public void DrawRoundRectangle(PenEx pen, Rectangle rc, Size size)
		{
			int w = Math.Min(size.Width, rc.Width), h = Math.Min(size.Height, rc.Height);
			int r = rc.Right - 1, b = rc.Bottom - 1;
			if (w <= 0 || h <= 0)
				return;
			using (GraphicsPath path = new GraphicsPath())
			{
				path.AddArc(rc.X, rc.Y, w, h, 180, 90);
				path.AddArc(r - w, rc.Y, w, h, 270, 90);
				path.AddArc(r - w, b - h, w, h, 0, 90);
				path.AddArc(rc.X, b - h, w, h, 90, 90);
				path.CloseFigure();
				graphics.DrawPath(pen.Pen, path);
			}
		}

		public void Dispose()
		{
			graphics.Dispose();
		}
	}
}
