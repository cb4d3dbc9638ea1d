/*
 * Shows a list of BListItem rows on top of OwnerDrawnList, which holds the items, the selection
 * and the scrolling. This class sets the row height, paints each row's background and then has the
 * item draw itself. It raises ItemActivate when a tap or the Return key is released. ResizeColumns
 * gives each column the width of its widest cell and then calls RefreshItems, which recomputes
 * scrolling and redraws. While the list is empty, NoItemsMessage, if set, is drawn over the client
 * area.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace IXTADOR.Interface.PPC
{
	public class BListView : OwnerDrawnList
	{
		#region Events
		public event EventHandler ItemActivate;
		public event EventHandler ColumnsChanged;
		#endregion
		#region Fields
		private string noItemsMessage = String.Empty;
		#endregion

		#region Constructors
		public BListView()
		{
            // Row height is the measured height of one character, times 1.8 (or 1.6 on VGA
            // devices), plus 3. For example, a 13-pixel font off VGA gives (int)(13 * 1.8 + 3) =
            // 26.
            float multiplier = Core.Device.isVGA ? 1.6f : 1.8f;

			using (Graphics g = CreateGraphics())
				ItemHeight = (int) (g.MeasureString("Z", VisualStyle.PlainTextFont).Height * multiplier + 3);

			ShowScrollbar = true;
		}
		#endregion

		#region Public properties
		/// <summary>
		/// Выделенный элемент списка
		/// </summary>
		public BListItem SelectedItem
		{
			// Returns null when nothing is selected (-1), when the index is past the end, or when
			// the item at that index is not a BListItem.
			get { return SelectedIndex < 0 || SelectedIndex >= BaseItems.Count ? null : BaseItems [SelectedIndex] as BListItem;  }
		}
		/// <summary>
		/// Сообщение, оображаемое, если в списке нет ни одного элемента
		/// </summary>
		public string NoItemsMessage
		{
			get { return noItemsMessage; }
			set 
			{ 
				if (noItemsMessage != value)
				{
					noItemsMessage = value;
				}
			}
		}
		#endregion
				
		#region Collection methods
		
		public void Add (BListItem value)
		{
			BaseItems.Add(value);
		}

		public void Remove (BListItem value)
		{
			BaseItems.Remove(value);
		}

		public void Clear()
		{
			BaseItems.Clear(); 
		}
		#endregion

		#region Public Methods
		/// <summary>
		///	Изменение размеров столбцов
		/// </summary>
		public void ResizeColumns()
		{
			if (BaseItems.Count != 0)
			{
				Graphics gr = CreateGraphics();
				
				// The column count comes from the first item, so every item must have at least
				// that many cells.
				int colCount = (BaseItems[0] as BListItem).Cells.Count;
				for (int col = 0; col < colCount; col++)
				{
					int cellMaxWidth = 0;	
					for (int i = 0; i < BaseItems.Count; i++)
					{
						Cell cell = (BaseItems[i] as BListItem).Cells[col];
						// A cell needs its text width plus 10, plus the bitmap width and 5 more
						// when it has a bitmap. For example, text 40 wide with a 16-pixel icon
						// needs 40 + 10 + 16 + 5 = 71.
						int tempWidth = (int)gr.MeasureString(cell.Text, cell.Font).Width;
						
						tempWidth = tempWidth + 10;
						
						if (cell.Bitmap != null)
							tempWidth += cell.Bitmap.Size.Width + 5;

						if (tempWidth > cellMaxWidth)
							cellMaxWidth = tempWidth;
					}

					// The second pass gives every cell in the column the same maximum width.
					for (int i = 0; i < BaseItems.Count; i++)
					{
						Cell cell = (BaseItems[i] as BListItem).Cells[col];
						cell.Width = cellMaxWidth;
					}
				}

				gr.Dispose();

				RefreshItems();
			}

			// ColumnsChanged is raised even when the list is empty and no widths were changed.
			if (ColumnsChanged != null)
				ColumnsChanged(this, EventArgs.Empty);
		}
		#endregion
		
		#region Drawing
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);

			if (BaseItems.Count == 0 && noItemsMessage != string.Empty && noItemsMessage != null)
			{
				StringFormat sf = new StringFormat();
				
				// A message wider than the control minus 10 pixels is aligned to the top instead
				// of centred vertically, so its wrapped lines run downward from the top edge.
				if (e.Graphics.MeasureString(noItemsMessage, VisualStyle.PlainTextFont).Width + 10 > ClientRectangle.Width)
					sf.LineAlignment = StringAlignment.Near;
				else
					sf.LineAlignment = StringAlignment.Center;
				
				sf.Alignment = StringAlignment.Center;
				
				e.Graphics.DrawString(noItemsMessage, VisualStyle.PlainTextFont,
					new SolidBrush(VisualStyle.HeaderForeColor), ClientRectangle, sf);
			}
		}

		protected override void OnDrawItem(object sender, DrawItemEventArgs e)
		{
			BListItem item = null;

			if (e.Index > -1 && e.Index < BaseItems.Count)
			{
				item = (BListItem) BaseItems[e.Index];
			}
			else
				return;

			Rectangle bounds = e.Bounds;
			
			// Backgrounds are chosen in this order. A selected row gets the selected gradient and
			// a focus rectangle. Otherwise the row gets a slice of the background image if one is
			// set, then the style gradient, then alternating solid colours by even or odd index.
			if (e.State == DrawItemState.Selected)
			{
				e.DrawGradientBackground(VisualStyle.BListSelectedItemColor1, VisualStyle.BListSelectedItemColor2);

				e.DrawFocusRectangle();
			}
            else 
                if (BackgroundImage != null)
                {
                    // This takes the band of the background image at this row's Y and draws it one
                    // pixel lower, so the image stays aligned with the rows behind it.
                    Rectangle imgRect = new Rectangle(0, bounds.Y, bounds.Width, bounds.Height);
                    e.Graphics.DrawImage(BackgroundImage, 0, bounds.Y + 1, imgRect, GraphicsUnit.Pixel);
                }

			else
			{
				if (VisualStyle.FillGradient)
				{
					e.DrawGradientBackground(VisualStyle.BListItemColor1, VisualStyle.BListItemColor2);
				}
				else
				{
					// заполнение только фона
					e.Graphics.FillRectangle(
						new SolidBrush( (e.Index % 2 == 0)? System.Drawing.Color.LightSkyBlue : 
						System.Drawing.Color.LightBlue),
						bounds.X, bounds.Y + 1, 
						bounds.Width, bounds.Height );
				}
			}
						
			base.OnDrawItem (sender, e);
					
			// Рисуем элемент
			item.Draw(new PaintEventArgs(e.Graphics, bounds));
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);

			// Returns early when the selection points past the last item, for example after items
			// were removed.
			if (SelectedIndex > BaseItems.Count - 1)
				return;

			if (ItemActivate != null && BaseItems.Count != 0)
				ItemActivate(this, e);
		}
		
		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
				
			if (SelectedIndex > BaseItems.Count - 1)
				return;
				
			// Activation by key fires only on Return, and only while the list has items.
			if (e.KeyCode == Keys.Return && ItemActivate != null && BaseItems.Count != 0)
				ItemActivate(this, e);				
		}		

		#endregion
	}
}
