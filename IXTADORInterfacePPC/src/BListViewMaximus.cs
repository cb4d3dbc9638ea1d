using System;
using System.Windows.Forms;
using System.Drawing;

namespace IXTADOR.Interface.PPC
{
	public class BListViewMaximus : Control
	{
		private BListItem header;
		private BListView list;
		private BPopupMenu menu;
		private int headerHeight = 25;

		public BListViewMaximus()
		{
			this.header = new BListItem();
			// Header cells are drawn with vertical separators between columns.
			this.header.drawVerticalSeparator = true;
			this.menu = new BPopupMenu();
			this.list = new BListView();
			this.list.ColumnsChanged += this.list_ColumnsChanged;
			this.list.MouseDown += this.list_MouseDown;
			this.list.ItemActivate += this.list_ItemActivate;
			this.Controls.Add(this.list);
			this.Controls.Add(this.menu);

			Graphics g = this.CreateGraphics();
			// The menu starts closed and opens only on item activation. Closed only once the handle
			// above exists: Mono leaves a child hidden before that outside this control's window.
			this.menu.Close();
			// The header is one and a half lines of plain text plus 3 pixels. For example, a text
			// height of 14 gives 14 * 1.5 + 3 = 24.
			this.headerHeight = (int)(g.MeasureString("Z", VisualStyle.PlainTextFont).Height * 1.5 + 3);
			g.Dispose();
		}

		#region вычисляемые свойстива

		public int HeaderHeight
		{
			get
			{
				return this.headerHeight;
			}
			set
			{
				if (this.headerHeight != value)
				{
					this.headerHeight = value;
					this.Invalidate();
				}
			}
		}

		public BListItem Header
		{
			get
			{
				return this.header;
			}
		}

		public BListView ListView
		{
			get
			{
				return this.list;
			}
		}

		public BPopupMenu Menu
		{
			get
			{
				return this.menu;
			}
		}

		#endregion

		#region Обработчики событий

		private void list_ColumnsChanged(object sender, EventArgs e)
		{
			// после пересчета размеров и заполнения списка должен произойти
			// отрисовка, но требование может прийти и вне момента обновления 
			// списка. при этом, если список пуст... даже незачем вызывать 
			// ResizeColumns. просто возьмем и нарисуем header
			// а если список не пуст, и когда размеры ячеек вычисились, то
			// можно смело растянуть заголовок до размеров списка и перерисоваться

			// The list's place depends on whether it is empty, so it is laid out again for the new
			// rows.
			this.OnResize(EventArgs.Empty);

			// запомним размеры элементов заголовка в их начальном положении
			if (this.list.BaseItems.Count > 0 && this.header.Cells.Count > 0)
			{
				// берем первую строку как опорную для вычисления размеров колонок
				BListItem bli = this.list.BaseItems[0] as BListItem;
				// The first row sets the column widths. It needs at least as many cells as the
				// header.
				for (int i = 0; i < this.header.Cells.Count; i++)
				{
					// опорка и заголовок приводятся друг к другу: берем наибольшие размеры
					int max = Math.Max(this.header.Cells[i].Width, bli.Cells[i].Width);
					// Both header and row take the wider of the two. For example, widths 40 and 55
					// both become 55.
					this.header.Cells[i].Width = bli.Cells[i].Width = max;
				}

				this.list.RefreshItems();
				this.Invalidate();
			}
			else
			{
				// список пуст
				// но должны отобразиться колонки
				using (Graphics g = this.CreateGraphics())
				{
					foreach (Cell c in this.header.Cells)
					{
						// With an empty list, the header cells are sized to their own text with no
						// padding.
						c.Width = (int)g.MeasureString(c.Text, c.Font).Width;
					}
				}
				this.Invalidate();
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);

			// An empty list covers the whole control, because no header is painted then.
			if (this.list.BaseItems.Count == 0)
			{
				// в списке нет элементов
				this.list.Bounds = new Rectangle(0, 0, this.Width, this.Height);
			}
			else
			{
				// в списке есть элементы
				this.list.Bounds = new Rectangle(0, this.HeaderHeight, this.Width, this.Height - this.HeaderHeight);
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			// отрисовываем только при секлоько-нибудь информативном списке
			if (this.list.BaseItems.Count == 0)
				return;

			// The header strip spans the full width at the top, above the list placed by OnResize.
			Rectangle hr = new Rectangle(0, 0, this.ClientRectangle.Width, this.headerHeight);
			e.Graphics.FillRectangle(new SolidBrush(VisualStyle.ListHeaderColor), hr);
			this.header.Draw(new PaintEventArgs(e.Graphics, hr));
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			// Any tap on the control or the list closes an open popup menu.
			if (this.menu.Visible)
				this.menu.Close();
		}

		private void list_MouseDown(object sender, MouseEventArgs e)
		{
			this.OnMouseDown(e);
		}

		private void list_ItemActivate(object sender, EventArgs e)
		{
			Point p;
			if (e is MouseEventArgs)
			{
				MouseEventArgs m = e as MouseEventArgs;
				// The tap is in the list's coordinates; the menu is placed in this control's.
				p = new Point(m.X, m.Y + this.list.Top);
				if (p.Y + this.menu.Height > this.Bounds.Bottom)
					p.Y -= this.menu.Height / 2;
				if (p.X + this.menu.Width > this.Bounds.Right)
					p.X -= this.menu.Width / 2;
			}
			else
			{
				p = new Point();
				p.X = this.Width / 2;
				p.Y = this.list.ItemHeight * (this.list.SelectedIndex - this.list.TopIndex) + this.list.Top;
			}

			this.menu.Show(p);
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			// Focus is passed to the inner list so that keys reach it.
			this.list.Focus();
		}

		#endregion
	}
}
