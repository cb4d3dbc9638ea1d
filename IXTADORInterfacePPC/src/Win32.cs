using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace IXTADOR.Interface.PPC
{
	/// <summary>
	/// The Win32 pieces GradientFill and TextBoxBonus use; the gradient is drawn into the hdc
	/// through System.Drawing.
	/// </summary>
	public static class Win32
	{
		public const uint WM_LBUTTONUP = 0x0202;

		public struct TRIVERTEX
		{
			public int x;
			public int y;
			public ushort Red;
			public ushort Green;
			public ushort Blue;
			public ushort Alpha;

			public TRIVERTEX(int x, int y, Color color)
			{
				this.x = x;
				this.y = y;
				Red = (ushort)(color.R << 8);
				Green = (ushort)(color.G << 8);
				Blue = (ushort)(color.B << 8);
				Alpha = (ushort)(color.A << 8);
			}

			public Color Color
			{
				get { return Color.FromArgb(Alpha >> 8, Red >> 8, Green >> 8, Blue >> 8); }
			}
		}

		public struct GRADIENT_RECT
		{
			public uint UpperLeft;
			public uint LowerRight;

			public GRADIENT_RECT(uint upperLeft, uint lowerRight)
			{
				UpperLeft = upperLeft;
				LowerRight = lowerRight;
			}
		}

		/// <summary>
		/// Fills each rectangle from its upper-left vertex colour to its lower-right one; mode 0
		/// runs left to right, 1 top to bottom.
		/// </summary>
		public static bool GradientFill(IntPtr hdc, TRIVERTEX[] pVertex, uint dwNumVertex, GRADIENT_RECT[] pMesh, uint dwNumMesh, uint dwMode)
		{
			if (dwMode > 1)
				return false;
			using (Graphics g = Graphics.FromHdc(hdc))
			{
				for (int i = 0; i < dwNumMesh; i++)
				{
					TRIVERTEX a = pVertex[pMesh[i].UpperLeft], b = pVertex[pMesh[i].LowerRight];
					Rectangle r = Rectangle.FromLTRB(a.x, a.y, b.x, b.y);
					if (r.Width <= 0 || r.Height <= 0)
						continue;
					using (LinearGradientBrush brush = new LinearGradientBrush(r, a.Color, b.Color,
						dwMode == 0 ? LinearGradientMode.Horizontal : LinearGradientMode.Vertical))
					{
						brush.WrapMode = WrapMode.TileFlipXY;
						g.FillRectangle(brush, r);
					}
				}
			}
			return true;
		}

		public static Point LParamToPoint(int lParam)
		{
			return new Point((short)(lParam & 0xFFFF), (short)(lParam >> 16));
		}
	}
}
