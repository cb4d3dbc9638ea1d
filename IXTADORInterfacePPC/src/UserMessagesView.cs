using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using IXTADOR.Basics;
using IXTADOR.Core;
using IXTADOR.Net;
using IXTADOR.Interface.PPC;

namespace IXTADOR.Interface.PPC
{
	/// <summary>
	/// Представление личных сообщений
	/// </summary>
	public class UserMessagesView : TypicalScreen, ISipScreenable
	{
		// доменное меню устройства
		private MenuItem miRefresh = null;

		private ArrangementControl buttons = null;

		private UserMessages messages;

		private static UserMessagesView instance;

		// если объект устарел, но в этом случае инициируется переспрос
		// получать сообщения с сервера
		public static UserMessagesView Create()
		{
			UserMessages msgs = new UserMessages();
			
			// запрос к серверу на получение всего списка сообщений отправленных
			// в том числе этому пользователю
			bool ok = false;
			// The callback sets ok, and ok is read after this call returns. A view is built only
			// on success; otherwise null is returned.
			msgs.GetMessagesFromServer(
				new ProgressDelegate(ScreenManager.ShowModalWaitScreen),
				delegate(object o, ProtocolResultEventArgs pe)
				{
					if (pe.ProtocolState == ProtocolState.OK &&
						pe.ResultCode == 0)
					{
						ok = true;
					}
					ScreenManager.ShowMessageBox(pe.Message);
				});
			
			if (!ok)
				return null;
			return new UserMessagesView(msgs);
		}

		private BListViewMaximus contents = new BListViewMaximus();

		protected UserMessagesView(UserMessages messages)
		{
			this.Messages = messages;

			this.contents.ListView.NoItemsMessage = "Входящих сообщений нет";

			this.Init();
			this.RefreshList();
		}

		private void Init()
		{
			// шапка списка
			// первая колонка - иконка состояния
			Cell c = new Cell();
			// The empty first header cell heads the status icon column.
			this.contents.Header.Cells.Add(c);
			c = new Cell("От кого");
			this.contents.Header.Cells.Add(c);
			c = new Cell("Когда");
			this.contents.Header.Cells.Add(c);
	
			// меню "Открыть"
			BMenuItem mi = new BMenuItem("Открыть");
			mi.Click += OnOpen;
			this.contents.Menu.Add(mi);
			// меню "Ответить"
			BMenuItem miReply = new BMenuItem("Ответить");
			miReply.Click += OnReply;
			this.contents.Menu.Add(miReply);
			// меню "Удалить"
			BMenuItem miRemove = new BMenuItem("Удалить");
			miRemove.Click += OnRemove;
			this.contents.Menu.Add(miRemove);
		}

		/// <summary>
		/// Обновление отображаемого списка сообщений
		/// </summary>
		public void RefreshList()
		{
			this.contents.ListView.Clear();
			using (Graphics g = this.CreateGraphics())
			{
				BListItem li;
				Cell c;
				foreach (UserMessage msg in this.Messages)
				{
					li = new BListItem();
					
					// иконка состояния сообщения
					c = new Cell();
					if (msg.IsNew)
						c.Bitmap = ResourceManager.LoadBitmap("msg_unread.png");
					else
						c.Bitmap = ResourceManager.LoadBitmap("msg_read.png");
					// The icon column is exactly as wide as the bitmap.
					c.Width = c.Bitmap.Width;
					li.Cells.Add(c);

					// отправитель
					c = new Cell(msg.sender);
					// Sender and date cells get their measured text width plus 5 pixels of
					// padding.
					c.Width = (int)g.MeasureString(msg.sender, c.Font).Width + 5; // magic 5
					li.Cells.Add(c);

					// дата отправки
					c = new Cell(msg.date.ToString());
					c.Width = (int)g.MeasureString(msg.date.ToString(), c.Font).Width + 5; // magic 5
					li.Cells.Add(c);
					
					li.Tag = msg;

					this.contents.ListView.Add(li);
				}
				// в классе BListView при добавлении пересчитывать в списке отображаемые элементы
				// это нужно для последующего корректного отображения списка. но... после добавления
				// всех элементов этот трюк нужно повторить еще раз
				this.contents.ListView.ResizeColumns();
				this.contents.ListView.RefreshItems();
				
				// The new-message flag is cleared once the list is shown. Instance will not reload
				// again until something sets the flag.
				UserMessages.NewMessageExist = false;
			}
		}

		/// <summary>
		/// Список сообщений
		/// </summary>
		public UserMessages Messages
		{
			get
			{
				return this.messages;
			}
			set
			{
				if (this.messages != value)
					this.messages = value;
			}
		}

		public override string HeaderText
		{
			get
			{
				return "Мои сообщения";
			}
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
					
					AlphaImageControl newbtn = new AlphaImageControl("write_actv.png", "write_psv.png");
					newbtn.Click += this.OnNewMessage;
					this.buttons.Controls.Add(newbtn);
				}
				
				return this.buttons;
			}
		}

		/// <summary>
		/// Внутренние элементы экрана
		/// </summary>
		protected override Control Contents
		{
			get
			{
				return this.contents;
			}
		}

		public override MainMenu Menu
		{
			get
			{
				if (this.miRefresh == null)
				{
					this.miRefresh = new MenuItem();
					this.miRefresh.Text = "Обновить";
					this.miRefresh.Click += this.ForceReload;
					base.Menu.MenuItems.Add(this.miRefresh);
				}
				return base.Menu;
			}
		}

		/// <summary>
		/// Обработка действия "Написать сообщение"
		/// </summary>
		private void OnNewMessage(object sender, EventArgs e)
		{
			ScreenManager.GoForward(new UserMessageEditor());
		}

		/// <summary>
		/// Обработка действия "Открыть"
		/// </summary>
		private void OnOpen(object sender, EventArgs e)
		{
			if (this.contents.ListView.SelectedItem == null)
				return;

			// помечаем как прочитанное
			UserMessage um = (UserMessage)this.contents.ListView.SelectedItem.Tag;
			if (um.IsNew)
			{
				um.IsNew = false;
				// The list is rebuilt before the message opens, so the icon switches to read.
				this.RefreshList();
			}
			
			// просмотр письма
			UserMessageViewer v = new UserMessageViewer(um);
			v.HeaderText = "Письмо от: " + um.sender;
			ScreenManager.GoForward(v);
		}

		/// <summary>
		/// Обработка действия "Ответить"
		/// </summary>
		private void OnReply(object sender, EventArgs e)
		{
			if (this.contents.ListView.SelectedItem == null)
				return;

			// помечаем как прочитанное
			UserMessage um = (UserMessage)this.contents.ListView.SelectedItem.Tag;
			if (um.IsNew)
			{
				um.IsNew = false;
				// Replying also marks the message read and rebuilds the list before the editor
				// opens.
				this.RefreshList();
			}
			
			// ответ на письмо
			UserMessageEditor ume = new UserMessageEditor(um);
			ume.HeaderText = "Ответить";
			ScreenManager.GoForward(ume);
		}

		/// <summary>
		/// Обработка действия "Удалить"
		/// </summary>
		private void OnRemove(object sender, EventArgs e)
		{
			if (this.contents.ListView.SelectedItem == null)
				return;

			UserMessage msg = (UserMessage)this.contents.ListView.SelectedItem.Tag;
			DialogResult res = ScreenManager.ShowMessageBox("Удалить сообщение?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
			// каждый месседж - отдельное сообщение
			UserMessages tms = new UserMessages();
			tms.Add(msg);
			
			if (res == DialogResult.Yes)
			{
				// удаление с сервера
				this.Messages.RemoveMessagesFromServer(
					new ProgressDelegate(ScreenManager.ShowModalWaitScreen),
					delegate(object o, ProtocolResultEventArgs pe)
					{
						if (pe.ProtocolState == ProtocolState.OK &&
							pe.ResultCode == 0)
						{
							// The message is removed locally only after server success. The list
							// is rebuilt and the message shown in every case.
							this.Messages.Remove(msg);
						}
						this.RefreshList();
						ScreenManager.ShowMessageBox(pe.Message);
					},
					tms
				);
			}
		}

		public void ForceReload(object sender, EventArgs e)
		{
			// The collection is replaced before the request, and the list is rebuilt after the
			// call returns.
			this.messages = new UserMessages();
			this.messages.GetMessagesFromServer(
				new ProgressDelegate(ScreenManager.ShowModalWaitScreen),
				delegate(object o, ProtocolResultEventArgs pe)
                {
                    ScreenManager.ShowMessageBox(pe.Message);
				}
			);
			this.RefreshList();
		}

		public static UserMessagesView Instance
		{
			get
			{
				// The first access fetches from the server. Later accesses reload only when the
				// new-message flag is set. If Create returns null, the next access tries again.
				if (instance == null)
					instance = Create();
				else if (UserMessages.NewMessageExist)
					instance.ForceReload(null, EventArgs.Empty);

				return instance;
			}
		}

		public bool HandleSip
		{
			get
			{
				return true;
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
	}
}
