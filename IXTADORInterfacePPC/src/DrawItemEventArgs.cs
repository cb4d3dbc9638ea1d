/*
 * Carries what an owner-drawn list item needs to paint itself (graphics surface, font, bounds,
 * index, state and colours) and offers helpers that paint into those bounds. Every fill helper
 * uses the same rectangle: it is shifted one pixel right and one pixel down, and it is one pixel
 * shorter. A plain fill, a highlight fill and a gradient fill therefore cover the same area. The
 * focus frame sits one pixel inside the bounds.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace IXTADOR.Interface.PPC
{
	public class DrawItemEventArgs : EventArgs
	{
		private Color backColor;
		private Color foreColor;
		private Font font;
		private int index;
		private Graphics graphics;
		private Rectangle rect;
		private DrawItemState state;

		public Graphics nativeGraphics;

		#region CONSTRUCTORS

		public DrawItemEventArgs(Graphics graphics, Font font, Rectangle rect,
			int index, DrawItemState state, Color foreColor, Color backColor)
		{
			this.graphics = graphics;
			this.font = font;
			this.rect = rect;
			this.index = index;
			this.state = state;
			this.foreColor = foreColor;
			this.backColor = backColor;
		}

		/// <summary>
		/// Used when the caller supplies no colours: text defaults to SystemColors.ControlText and
		/// background to SystemColors.Window.
		/// </summary>
		public DrawItemEventArgs(Graphics graphics, Font font, Rectangle rect,
			int index, DrawItemState state)
		{
			this.graphics = graphics;
			this.font = font;
			this.rect = rect;
			this.index = index;
			this.state = state;
			this.foreColor = SystemColors.ControlText;
			this.backColor = SystemColors.Window;
		}

		#endregion

		public Rectangle Bounds
		{
			get
			{
				return this.rect;
			}
		}

		public virtual void DrawBackground()
		{
			Brush brush;
			// The highlight brush is chosen only when the state equals Selected exactly; any other
			// value, including Selected combined with another flag, fills with backColor.
			if (state == DrawItemState.Selected)
			{
				brush = new SolidBrush(SystemColors.Highlight);
			}
			else
			{
				brush = new SolidBrush(backColor);
			}
			// For bounds (0,0,100,20) the filled area becomes (1,1,100,19) once the next line
			// moves it down.
			Rectangle rect = new Rectangle(this.rect.X + 1, this.rect.Y, this.rect.Width, this.rect.Height - 1);
			rect.Y += 1;
			this.graphics.FillRectangle(brush, rect);
			brush.Dispose();
		}

		public virtual void DrawBackground(Color color)
		{
			Brush brush = new SolidBrush(color);
			Rectangle rect = new Rectangle(this.rect.X + 1, this.rect.Y, this.rect.Width, this.rect.Height - 1);
			rect.Y += 1;
			this.graphics.FillRectangle(brush, rect);
			brush.Dispose();
		}

		public virtual void DrawGradientBackground(Color color1, Color color2)
		{
			// With gradients turned off in VisualStyle, the row gets a flat fill in color1.
			if (!VisualStyle.FillGradient)
			{
				this.DrawBackground(color1);
				return;
			}
			Rectangle r = new Rectangle(this.rect.X + 1, this.rect.Y, this.rect.Width, this.rect.Height - 1);
			r.Y += 1;
			// The top third fades from color1 to color2 and the rest fades back. For bounds height
			// 20, r is 19 high, r1 gets 19/3 = 6 and r2 starts 6 lower with 38/3+1 = 13, so the
			// two parts cover all 19 rows.
			Rectangle r1 = new Rectangle(r.X, r.Y, r.Width, r.Height / 3);
			Rectangle r2 = new Rectangle(r.X, r.Y + r.Height / 3, r.Width, (r.Height * 2) / 3 + 1);
			
			Graphics gr = this.graphics;
			GradientFill.Fill(gr, r1, color1, color2, GradientFill.FillDirection.TopToBottom);
			GradientFill.Fill(gr, r2, color2, color1, GradientFill.FillDirection.TopToBottom);
		}

		public virtual void DrawFocusRectangle()
		{
			Rectangle r = this.rect;
			// Shrinks the frame by one pixel on every side so it stays inside the item bounds.
			r.Inflate(-1, -1);
			using (Pen pen = new Pen(SystemColors.Highlight))
				this.graphics.DrawRectangle(pen, r);
		}

		public DrawItemState State
		{
			get
			{
				return this.state;
			}
		}

		public Graphics Graphics
		{
			get
			{
				return this.graphics;
			}
		}

		public int Index
		{
			get
			{
				return this.index;
			}
		}

		public Font Font
		{
			get
			{
				return this.font;
			}
		}

		public Color BackColor
		{
			get
			{
				return this.backColor;
			}
		}

		public Color ForeColor
		{
			get
			{
				return this.foreColor;
			}
		}
	}
}
