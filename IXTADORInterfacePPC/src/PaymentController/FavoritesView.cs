using System;
using System.Drawing;
using System.Windows.Forms;
using IXTADOR.Basics;
using IXTADOR.Core;
using IXTADOR.Net;
using IXTADOR.Interface.PPC;

namespace IXTADOR.Interface.PPC.PaymentController
{
	/// <summary>
	/// Представление избранных платежей
	/// </summary>
	public class FavoritesView : TypicalScreen
	{
		#region Events

		public event PaymentHandler PayFavorite;

		public event PaymentHandler EditFavorite;

		public event PaymentHandler RemoveFavorite;

		public event EventHandler NewFavorite;

		#endregion

		private ArrangementControl buttons = null;

		// список избранных платежей
		private BListView list = new BListView();

		// меню, с которым можно выполнить действие над выбранной
		// записью избранного
		private BPopupMenu menu = new BPopupMenu();

		// доменное меню устройства
		private MenuItem miRefresh = null;

		public FavoritesView()
		{
			// измерим символ и установим произвольную высоту строки
			Graphics g = CreateGraphics();
			// Row height fits two lines of plain text plus 3 pixels. For example, a glyph 13 px
			// high gives 2 * 13 + 3 = 29.
			this.list.ItemHeight = 2 * (int)g.MeasureString("A", VisualStyle.PlainTextFont).Height + 3;
			g.Dispose();

			// события сенсорных действий по списку
			this.list.ItemActivate += this.list_ItemActivate;
			// Taps on the list are passed to the screen's OnMouseDown, so an open popup menu
			// closes when the list is touched.
			this.list.MouseDown += new MouseEventHandler(list_MouseDown);
			this.list.NoItemsMessage = "Избранных платежей нет";

			// наполним список
			this.RefreshList();

			// меню "Оплатить"
			BMenuItem mi = new BMenuItem("Оплатить");
			mi.Click += OnPayClick;
			this.menu.Add(mi);
			// меню "Изменить"
			mi = new BMenuItem("Редактировать");
			mi.Click += OnEditClick;
			this.menu.Add(mi);
			// меню "Удалить"
			mi = new BMenuItem("Удалить");
			mi.Click += OnRemoveFavoriteClick;
			this.menu.Add(mi);

			// The popup menu is a child control of the screen. It stays hidden until an item is
			// activated.
			this.Controls.Add(this.menu);
			this.menu.Hide();
		}

		/// <summary>
		/// Обновление отображаемого списка избранного
		/// </summary>
		public void RefreshList()
		{
			this.list.Clear();
			Graphics g = this.CreateGraphics();
			
			foreach (FavoritePayment fp in Global.Favorites)
			{
				// Entries with no fields or no recipient are skipped. Every item's Tag is
				// therefore a FavoritePayment that has both set.
				if (fp.Fields == null || fp.Recipient == null)
					continue;

				BListItem li = new BListItem();

				// Arguments
				Cell c = new Cell(fp.Fields.Account.value);
				c.Font = VisualStyle.TitleFont;
				// Cell width is the measured text width plus 5 pixels of padding.
				c.Width = (int)g.MeasureString(fp.Fields.Account.value, c.Font).Width + 5; // magic 5
				li.Cells.Add(c);
				
				// Title
				c = new Cell(fp.Title);
				c.Font = VisualStyle.PlainTextFont;
				c.Width = (int)g.MeasureString(fp.Title, c.Font).Width + 5; // magic 5
				li.Cells.Add(c);
				// The menu handlers read the FavoritePayment back from Tag.
				li.Tag = fp;
				
				this.list.Add(li);
			}
			g.Dispose();

			// в классе BListView при добавлении пересчитывать в списке отображаемые элементы
			// это нужно для последующего корректного отображения списка. но... после добавления
			// всех элементов этот трюк нужно повторить еще раз
			this.list.RefreshItems();
		}

		/// <summary>
		/// Обработка действия "Меню->Оплатить"
		/// </summary>
		protected virtual void OnPayClick(object sender, EventArgs e)
		{
			if (this.list.SelectedItem == null)
				return;

			// данные из избранного платежа передадим в обработчик PayFavorite
			FavoritePayment fp = (FavoritePayment)this.list.SelectedItem.Tag;
			// With no subscriber nothing is paid, but the list is still rebuilt afterwards.
			if (this.PayFavorite != null)
				this.PayFavorite(fp);

			// избранное могло быть удалено
			this.RefreshList();
		}

		/// <summary>
		/// Обработка действия "Меню->Изменить"
		/// </summary>
		protected virtual void OnEditClick(object sender, EventArgs e)
		{
			if (this.list.SelectedItem == null)
				return;

			FavoritePayment fp = (FavoritePayment)this.list.SelectedItem.Tag;
			if (this.EditFavorite != null)
				this.EditFavorite(fp);
			
			this.RefreshList();
		}

		/// <summary>
		/// Обработка действия "Меню->Удалить"
		/// </summary>
		protected virtual void OnRemoveFavoriteClick(object sender, EventArgs e)
		{
			if (this.list.SelectedItem == null)
				return;

			DialogResult res = ScreenManager.ShowMessageBox("Удалить запись?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
			// Only an explicit No cancels. Any other result goes on to removal.
			if (res == DialogResult.No)
				return;

			FavoritePayment fp = (FavoritePayment)this.list.SelectedItem.Tag;
			if (this.RemoveFavorite != null)
				this.RemoveFavorite(fp);
			
			this.RefreshList();
		}
		
		/// <summary>
		/// Обработка действия "Меню->Обновить"
		/// </summary>
		private void OnGetFavorites(object sender, EventArgs e)
		{
			bool ok = false;

			// загружаем с сервера избранное
			FavoriteList flist = new FavoriteList();
			// The callback sets ok, and ok is checked after this call returns. So the list is
			// rebuilt only if the callback ran and reported success by then.
			flist.GetFavoritesFromServer(
				new ProgressDelegate(ScreenManager.ShowModalWaitScreen),
				delegate(object o, ProtocolResultEventArgs pe)
				{
					// Only a completed request with result code 0 replaces the global favourites
					// and saves them.
					if (pe.ProtocolState == ProtocolState.OK &&
						pe.ResultCode == 0)
					{
						Global.Favorites = flist;
						Storage.Save(Global.Favorites);
						ok = true;
					}
					ScreenManager.ShowMessageBox(pe.Message);
				});

			// обновляем список
			if (ok)
				this.RefreshList();
		}

		#region Descendant

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// меню закрывается при нажатии в любом месте экрана
			if (this.menu.Visible)
				this.menu.Close();

			base.OnMouseDown(e);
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
				p = new Point(m.X, m.Y);
				// The menu moves back by half its size when it would run past the bottom or right
				// edge of the screen.
				if (p.Y + this.menu.Height > this.Bounds.Bottom)
					p.Y -= this.menu.Height / 2;
				if (p.X + this.menu.Width > this.Bounds.Right)
					p.X -= this.menu.Width / 2;
			}
			else
			{
				p = new Point();
				p.X = this.Width / 2;
				// For keyboard activation the menu is placed at the selected row, counted from the
				// first visible row. For example, ItemHeight 29, SelectedIndex 5, TopIndex 2 and
				// list top 0 give Y = 87.
				p.Y = list.ItemHeight * (this.list.SelectedIndex - this.list.TopIndex) + this.list.Top;
			}

			this.menu.Show(p);
		}

		public override MainMenu Menu
		{
			get
			{
				// The refresh item is added only once. Later reads return the same base menu.
				if (this.miRefresh == null)
				{
					this.miRefresh = new MenuItem();
					this.miRefresh.Text = "Обновить";
					this.miRefresh.Click += this.OnGetFavorites;
					base.Menu.MenuItems.Add(this.miRefresh);
				}
				return base.Menu;
			}
		}

		public override string HeaderText
		{
			get
			{
				return "Избранные платежи";
			}
			// The setter is ignored, so the header text stays fixed.
			set
			{
			}
		}

		/// <summary>
		/// Панель кнопок
		/// </summary>
		protected override ArrangementControl Buttons
		{
			get
			{
				if (this.buttons == null)
				{
					this.buttons = new ArrangementControl();
					
					AlphaImageControl newbtn = new AlphaImageControl("new_actv.png", "new_psv.png", "Новая запись");
					newbtn.Click += delegate(object sender, EventArgs e)
						{
							if (this.NewFavorite != null)
								this.NewFavorite(this, EventArgs.Empty);
						};
					this.buttons.Controls.Add(newbtn);
				}
				
				return this.buttons;
			}
		}

		public override ContentsResizeMode ResizeMode
		{
			get
			{
				return ContentsResizeMode.None;
			}
			set
			{
			}
		}

		/// <summary>
		/// Внутренние элементы экрана
		/// </summary>
		protected override Control Contents
		{
			get
			{
				return this.list;
			}
		}

		#endregion
	}
}
