/*
 * Tests the personal-account messages. One user writes from UserMessageEditor; the other signs in
 * again through LoginScreen and finds the message in UserMessagesView, where each row carries its
 * UserMessage in Tag. Rows are tapped at their pixel height and popup items are found by their
 * text, so the tests go through the list and menu as a user would. run.Reply sets the answer to
 * confirmation dialogs: Yes for deletes, then back to OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using IXTADOR.Basics;
using IXTADOR.Core;
using IXTADOR.Interface.PPC;
using Microsoft.WindowsCE.Forms;
using Xunit;

namespace IXTADOR.Tests
{
	/// <summary>
	/// Messages of the personal account: TalkMenu's "Личный кабинет", write, open, reply, delete,
	/// refresh and the new-message notice of the main screen
	/// </summary>
	[Collection("Program")]
	public class MessageTests
	{
		readonly ProgramRun run;

		public MessageTests(ProgramRun run)
		{
			this.run = run;
		}

		/// <summary>Main screen, TalkMenu, "Личный кабинет"</summary>
		UserMessagesView Lk()
		{
			// TalkMenu is opened from MainScreen.Instance whatever screen is current.
			run.Call(run.Do(() => MainScreen.Instance), "OnTalkActivate", null, EventArgs.Empty);
			run.Call(run.Current, "OnLK", null, EventArgs.Empty);
			return Assert.IsType<UserMessagesView>(run.Current);
		}

		void Write(UserMessageEditor editor, string to, string text)
		{
			run.Do(() => ProgramRun.Get<MaskedEdit>(editor, "mskAddressee").Value = to);
			run.Do(() => ProgramRun.Get<TextBox>(editor, "tbEditor").Text = text);
			// On a refusal the message is in run.LastMessage.
			run.Call(editor, "OnSend", null, EventArgs.Empty);
		}

		UserMessageEditor NewMessage(UserMessagesView view)
		{
			run.Call(view, "OnNewMessage", null, EventArgs.Empty);
			return Assert.IsType<UserMessageEditor>(run.Current);
		}

		void SignIn(string[] user)
		{
			LoginScreen login = run.Do(() => new LoginScreen());
			run.Do(() => ScreenManager.GoForward(login));
			run.Do(() => ProgramRun.Get<MaskedEdit>(login, "mskLogin").Value = user[0]);
			run.Call(login, "OnOK", null, EventArgs.Empty);
			run.Do(() => ProgramRun.Get<MaskedEdit>(login, "mskPassword").Value = user[1]);
			// LoginScreen takes the login first and the password second, each followed by a call
			// of the same OnOK handler.
			run.Call(login, "OnOK", null, EventArgs.Empty);
		}

		/// <summary>A second user writes to the first, who signs in again; returns the writer</summary>
		string[] Received(string text)
		{
			string[] a = run.SignUp(), b = run.SignUp();
			// b, signed up last, writes to a, then a signs in.
			Write(NewMessage(Lk()), a[0], text);
			SignIn(a);
			return b;
		}

		static BListViewMaximus Contents(UserMessagesView view)
		{
			return ProgramRun.Get<BListViewMaximus>(view, "contents");
		}

		/// <summary>Taps a row of the list, then an item of the popup menu the tap opens</summary>
		void Tap(UserMessagesView view, int row, string item)
		{
			BListViewMaximus c = Contents(view);
			// Taps 2 pixels below the top of the row.
			run.Tap(c.ListView, row * c.ListView.ItemHeight + 2);
			// the menu's window is shown where its parent places it (on screen, over the list)
			Assert.Equal(run.Do(() => c.PointToScreen(c.Menu.Location)), run.Do(() => c.Menu.PointToScreen(Point.Empty)));
			// The item's index in the menu times ItemHeight, plus 2: index 1 with ItemHeight 30
			// gives y 32.
			run.Tap(c.Menu, run.Do(() => c.Menu.BaseItems.Cast<BMenuItem>().ToList().FindIndex(i => i.Text == item)) * c.Menu.ItemHeight + 2);
		}

		List<UserMessage> Shown(UserMessagesView view)
		{
			// Each row's Tag holds its UserMessage object.
			return run.Do(() => Contents(view).ListView.BaseItems.Cast<BListItem>().Select(i => (UserMessage)i.Tag).ToList());
		}

		[Fact]
		public void WriteRefusesAShortNumberAndTheOtherUserFindsTheMessageNewInLk()
		{
			string[] a = run.SignUp(), b = run.SignUp();
			UserMessageEditor editor = NewMessage(Lk());
			Write(editor, "903123", "Привет");
			// Six digits are refused; the number needs 10.
			Assert.Equal("Введённый номер телефона должен содержать 10 цифр", run.LastMessage);
			Write(editor, "9009999999", "Привет");
			Assert.Equal("Пользователь с таким номером не зарегистрирован", run.LastMessage);
			// After the refusal of an unregistered number the list is current again, so a new
			// editor is opened from it.
			Write(NewMessage(Assert.IsType<UserMessagesView>(run.Current)), a[0], "Привет");
			Assert.Equal("Пиcьмо отправлено!", run.LastMessage);
			Assert.IsType<UserMessagesView>(run.Current);

			SignIn(a);
			UserMessage msg = Assert.Single(Shown(Lk()));
			Assert.Equal(new[] { b[0], "Привет" }, new[] { msg.sender, msg.text });
			// The message stays new until it is opened.
			Assert.True(msg.IsNew);
		}

		[Fact]
		public void OpenShowsTheMessageMarkedRead()
		{
			Received("Открой меня");
			UserMessagesView view = Lk();
			Tap(view, 0, "Открыть");
			UserMessageViewer viewer = Assert.IsType<UserMessageViewer>(run.Current);
			Assert.Equal("Открой меня", ProgramRun.Get<Label>(viewer, "lMessage").Text);
			// Opening marks the message read, as seen through the list's own row.
			Assert.False(Shown(view)[0].IsNew);
		}

		[Fact]
		public void ReplyOfTheViewerWritesBackToTheSender()
		{
			string[] b = Received("Ответь");
			Tap(Lk(), 0, "Открыть");
			run.Call(run.Current, "OnReply", null, EventArgs.Empty);
			UserMessageEditor editor = Assert.IsType<UserMessageEditor>(run.Current);
			Assert.Equal("Ответить", editor.HeaderText);
			// The reply editor already holds the sender's number.
			Assert.Equal(b[0], run.Do(() => ProgramRun.Get<MaskedEdit>(editor, "mskAddressee").Value));
			Write(editor, b[0], "Отвечаю");
			Assert.Equal("Пиcьмо отправлено!", run.LastMessage);
		}

		[Fact]
		public void DeleteRemovesTheMessageAndRefreshLoadsANewOne()
		{
			Received("Удали");
			UserMessagesView view = Lk();
			run.Reply = DialogResult.Yes;
			Tap(view, 0, "Удалить");
			// Back to OK, so later dialogs are not answered Yes.
			run.Reply = DialogResult.OK;
			Assert.Empty(Shown(view));

			// Writing to one's own number puts a message in the now empty list, but only the
			// refresh shows it.
			Write(NewMessage(view), Global.User.Login, "Себе");
			run.Menu("Обновить");
			Assert.Equal("Себе", Assert.Single(Shown(view)).text);
		}

		[Fact]
		public void NoticeOfANewMessageOpensTheMessages()
		{
			// The flag is cleared first, so the notice checked comes from the message received in
			// this test.
			run.Do(() => UserMessages.NewMessageExist = false);
			Received("Заметь");
			Notification notice = ProgramRun.Get<Notification>(run.Do(() => MainScreen.Instance), "notifyNewMessage");
			Assert.True(notice.Visible);
			Form window = ProgramRun.Get<Form>(notice, "window");
			// The button is searched among all nested controls of the notice's window.
			run.Press(run.Do(() => All(window).OfType<Button>().First(x => x.Text == "Просмотреть")));
			Assert.Equal("Заметь", Shown(Assert.IsType<UserMessagesView>(run.Current))[0].text);
		}

		[Fact]
		public void MessagesComingToTheEmptyListShowTheHeaderAndThePopupKeepsItsItems()
		{
			run.SignUp();
			UserMessagesView view = Lk();
			BListViewMaximus c = Contents(view);
			Write(NewMessage(view), Global.User.Login, "Себе");
			run.Menu("Обновить");
			// A row now exists in the list that was built empty.
			Assert.Single(Shown(view));
			// the list, sized while empty, moves under the header its rows bring
			Assert.Equal(new Rectangle(0, c.HeaderHeight, c.Width, c.Height - c.HeaderHeight), run.Do(() => c.ListView.Bounds));

			// Taps the first row, 2 pixels down, to open its popup.
			run.Tap(c.ListView, 2);
			// the popup (no scroll bar) is drawn after its items are refreshed
			Color shown = run.Do(delegate
			{
				c.Menu.RefreshItems();
				using (Bitmap b = new Bitmap(c.Menu.Width, c.Menu.Height))
				{
					c.Menu.DrawToBitmap(b, new Rectangle(0, 0, b.Width, b.Height));
					return b.GetPixel(b.Width / 2, c.Menu.ItemHeight / 2);
				}
			});
			Color green = VisualStyle.BPopupMenuItemColor1;
			// The middle of the first item is sampled; the total R, G and B difference from the
			// style's item color must stay under 60.
			Assert.True(Math.Abs(shown.R - green.R) + Math.Abs(shown.G - green.G) + Math.Abs(shown.B - green.B) < 60, shown.ToString());

			// Down past the last item stays on it, and Return picks it
			run.Reply = DialogResult.Yes;
			for (int i = 0; i < 4; i++)
				run.Call(c.Menu, "OnKeyDown", new KeyEventArgs(Keys.Down));
			run.Call(c.Menu, "OnKeyUp", new KeyEventArgs(Keys.Return));
			run.Reply = DialogResult.OK;
			// The list ends empty, so the last item deleted the message, with Yes as its
			// confirmation.
			Assert.Empty(Shown(view));
		}

		static IEnumerable<Control> All(Control c)
		{
			// Depth first: a control's descendants come before it, and the root control itself is
			// left out.
			return c.Controls.Cast<Control>().SelectMany(x => All(x).Concat(new[] { x }));
		}
	}
}
