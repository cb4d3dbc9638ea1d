/*
 * Holds one table cell's text, font, colour, alignment, optional bitmap and width, and draws
 * itself into the paint event's clip rectangle. BListView.ResizeColumns writes Width, but Draw
 * lays out from the clip rectangle alone. Right alignment draws the bitmap at the left edge and
 * shifts the text right past it. Left alignment reserves room on the right for an alpha image when
 * one is present. Top and Bottom draw no content, only the optional separator.
 */
using System;
using IXTADOR.Core;

using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace IXTADOR.Interface.PPC
{
	public class Cell : IVisible
	{
		/// <summary>
		/// Ширина ячейки
		/// </summary>
		private int ratio = -1;
		/// <summary>
		/// Ширина ячейки в пикселях
		/// </summary>
		private int width;
		/// <summary>
		/// Выравнивание текста в ячейке
		/// </summary>
		private Alignment textAlignment;
		/// <summary>
		/// Цвет текста
		/// </summary>
		private Color textColor = Color.Black;
		/// <summary>
		/// Формат вывода текста
		/// </summary>
		private StringFormat m_stringFormat;

		private AlphaImage aImage;
		
		private Bitmap bitmap;
		private System.Drawing.Font font;
		private string text = String.Empty;

		public Cell()
		{
			// Right is the default layout: bitmap first, then text.
			textAlignment = Alignment.Right;
		}

		public Cell(string text)
		{
			textAlignment = Alignment.Right;
			this.text = text;
		}

		public int Ratio
		{
			get { return ratio; }
			set
			{
				if (ratio != value)
				{
					ratio = value;
				}
			}
		}

		public int Width
		{
			get { return width; }
			set
			{
				width = value;
			}
		}

		public Alignment TextAlignment
		{
			get { return textAlignment; }
			set
			{
				if (textAlignment != value)
				{
					textAlignment = value;
				}
			}
		}

		public Bitmap Bitmap
		{
			get { return bitmap; }
			set
			{
				bitmap = value;
			}
		}

		public System.Drawing.Font Font
		{
			get
			{
				// Falls back to VisualStyle.PlainTextFont on the first read and keeps it in the
				// field.
				if (font == null) 
					font = VisualStyle.PlainTextFont;

				return font;
			}
			set
			{
				font = value;
			}
		}

		/// <summary>
		/// Цвет текста
		/// </summary>
		public Color TextColor
		{
			get { return textColor; }
			set
			{
				if (textColor != value)
				{
					textColor = value;
				}
			}
		}

		/// <summary>
		/// Текст для вывода в ячейке
		/// </summary>
		public string Text
		{
			get { return text; }
			set { text = value; }
		}

		/// <summary>
		/// Формат вывода текста
		/// </summary>
		public StringFormat StringFormat
		{
			get 
			{
				// The default format starts text at the left (Near) and centres it vertically. It
				// is created once and reused.
				if (m_stringFormat == null)
				{
					m_stringFormat = new StringFormat();
					m_stringFormat.Alignment = StringAlignment.Near;
					m_stringFormat.LineAlignment = StringAlignment.Center;
				}
				return m_stringFormat;
			}
			set
			{
				if (m_stringFormat != value)
				{
					m_stringFormat = value;
				}
			}
		}
		
		#region IVisible Members
		public bool drawVerticalSeparator;

		public void Draw(System.Windows.Forms.PaintEventArgs e)
		{
			int margin = 2;
			int vMargin = 2;

			// This local width is the horizontal space used up so far. It starts at 0 and is
			// separate from the Width property.
			int width = 0;
			
			Rectangle textRect;
			Rectangle imageRect;
			Rectangle clientRect = e.ClipRectangle;

			switch (textAlignment)
			{
				case Alignment.Left:
				{					
					width = clientRect.Width - margin;
					if (aImage != null)
					{
						// The icon ends margin pixels before the right end of the text area and is
						// centred vertically, then shifted down by vMargin.
						imageRect = new Rectangle(width - margin - aImage.Size.Width, 
							(clientRect.Height / 2 - aImage.Size.Height / 2 + vMargin), 
							aImage.Size.Width, aImage.Size.Height);

						aImage.Draw(e.Graphics, imageRect);
						// The text then ends before the icon and its margin.
						width -= aImage.Size.Width + margin;
					}

					textRect = new Rectangle(clientRect.X + margin, clientRect.Y + vMargin, width - margin, clientRect.Height);

					using (SolidBrush brush = new SolidBrush(TextColor))
						e.Graphics.DrawString(Text, Font, brush, textRect, StringFormat);
				}
					break;
				case Alignment.Right:
				{
					if (bitmap != null)
					{
						ImageAttributes attr = new ImageAttributes();
						// The colour of the top-left pixel becomes the transparent key, so every
						// pixel of that colour in the bitmap is skipped.
						Color trans = bitmap.GetPixel(0, 0);
						attr.SetColorKey(trans, trans);

						imageRect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);

						// Because width is still 0 here, the bitmap sits margin pixels from the
						// left edge and is centred vertically. For example, a 30-pixel row and a
						// 16-pixel bitmap give a y offset of 7.
						Rectangle destRect = new Rectangle(clientRect.X + margin + width,
							clientRect.Y + (clientRect.Height / 2 - bitmap.Height / 2),
							bitmap.Width, bitmap.Height );

						e.Graphics.DrawImage(bitmap, destRect, imageRect.X, imageRect.Y, 
							imageRect.Width, imageRect.Height, GraphicsUnit.Pixel, attr);
						attr.Dispose();

						// With a 16-pixel bitmap, width becomes 18. The text then starts at X + 2
						// + 18 = X + 20 and is 20 pixels narrower than the cell.
						width += bitmap.Width + margin;
					}

					textRect = new Rectangle(clientRect.X + margin + width, clientRect.Y + vMargin, clientRect.Width - (margin + width), 
						clientRect.Height - vMargin);

					using (SolidBrush brush = new SolidBrush(TextColor))
						e.Graphics.DrawString(Text, Font, brush, textRect, StringFormat);
				}
					break;
				case Alignment.Top:
					break;
				case Alignment.Bottom:
					break;
			}

			// The separator is a white line one pixel inside the right edge, inset 2 pixels at top
			// and bottom. It is drawn for every alignment.
			if (drawVerticalSeparator)
				using (Pen pen = new Pen(Color.White))
					e.Graphics.DrawLine(pen, clientRect.Right - 1, clientRect.Top + 2, clientRect.Right - 1, clientRect.Bottom - 2);
		}
		#endregion
	}
}
