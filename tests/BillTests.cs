/*
 * Drives the bills screens of the running program through ProgramRun. In each test two users sign
 * up, and the one signed up last issues a bill to the first through BillEditor. The first user
 * then takes over again, opens the list and pays, rejects or answers the new-bill notice. Every
 * helper starts from the main screen with GoHome, so tests don't depend on the screen a previous
 * step left. List rows are read as arrays of cell texts. Popups are tapped only once they sit
 * where their parent places them on screen.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using IXTADOR.Core;
using IXTADOR.Interface.PPC;
using Microsoft.WindowsCE.Forms;
using Xunit;

namespace IXTADOR.Tests
{
	/// <summary>
	/// Bills between two users from the main screen's bills button: the list, pay, reject,
	/// BillEditor and the new-bill notice
	/// </summary>
	[Collection("Program")]
	public class BillTests
	{
		readonly ProgramRun run;

		public BillTests(ProgramRun run)
		{
			this.run = run;
		}

		/// <summary>The user signs in again from the main screen and asks the balance</summary>
		void As(string[] user)
		{
			run.Do(() => ScreenManager.GoHome());
			Be(user);
			// The balance request goes out under the login and password that Be has just stored,
			// which is what makes the switch of user take effect here.
			run.Menu("Баланс");
		}

		void Be(string[] user)
		{
			// Only the stored credentials change, through run.Do like every other touch of program
			// state in these tests.
			run.Do(() => { Global.User.Login = user[0]; Global.User.Password = user[1]; });
		}

		BillsView OpenBills()
		{
			run.Do(() => ScreenManager.GoHome());
			// The bills button is found by position, as the second child of butView, and IsType
			// fails if anything other than BillsView opens.
			run.Press(ProgramRun.Get<ArrangementControl>(run.Current, "butView").Controls[1]);
			return Assert.IsType<BillsView>(run.Current);
		}

		string[][] Rows(BillsView view)
		{
			BListView list = ProgramRun.Get<BListViewMaximus>(view, "list").ListView;
			// Reads every base item of the list, and for each one the texts of all its cells; the
			// tests expect sender, amount and comment in that order.
			return run.Do(() => list.BaseItems.Cast<BListItem>().Select(i => i.Cells.Select(c => c.Text).ToArray()).ToArray());
		}

		/// <summary>Fills BillEditor, opened by BillsView's button (no number: left empty), and presses OK</summary>
		void Issue(string to, string amount, bool sms = false)
		{
			BillsView view = OpenBills();
			// The first of the view's buttons opens BillEditor.
			run.Press(run.Do(() => ProgramRun.Get<ArrangementControl>(view, "buttons").Controls[0]));
			BillEditor editor = Assert.IsType<BillEditor>(run.Current);
			run.Do(delegate
			{
				// A null number leaves the field as the editor made it, which the bad-number test
				// uses to get the wrong-details message.
				if (to != null)
					ProgramRun.Get<System.Collections.Generic.List<MaskedEdit>>(editor, "extras")[0].Value = to;
				// Money.Parse of "0.00" gives a zero amount, which the editor refuses with
				// "Укажите сумму.".
				ProgramRun.Get<MoneyEditor>(editor, "moneyEditor").Value = Money.Parse(amount);
				// The comment is always "обед", which the list then shows as the third cell of the
				// row.
				ProgramRun.Get<TextBox>(editor, "tbComment").Text = "обед";
				ProgramRun.Get<RadioButton>(editor, "rbSMSNotify").Checked = sms;
			});
			// On success the program shows BillsView; on a refusal the editor stays current and
			// run.LastMessage holds the reason.
			run.Press(ProgramRun.Get<ArrangementControl>(editor, "buttons").Controls[0]);
		}

		/// <summary>Taps a bill, then the item of its popup</summary>
		void Choose(BillsView view, int row, int item)
		{
			BListViewMaximus list = ProgramRun.Get<BListViewMaximus>(view, "list");
			Tap(list.ListView, row);
			Tap(list.Menu, item);
		}

		void Tap(OwnerDrawnList c, int row)
		{
			// x 10 falls inside the row, and y lands 2 pixels below the row's top: row 1 with
			// ItemHeight 30 gives y 32.
			Point m = new Point(10, row * c.ItemHeight + 2);
			// The point counts as there only when the control is visible, contains it, and its
			// screen position matches the place its parent gives the control.
			Func<bool> there = () => run.Do(() => c.Visible && c.ClientRectangle.Contains(m) && c.PointToScreen(m) == c.Parent.PointToScreen(c.Location + (Size)m));
			// a popup shown for the first time gets its size from the X server's answer a moment later
			for (int i = 0; i < 40 && !there(); i++)
				Thread.Sleep(50);
			Assert.True(there(), "nothing to tap there");
			run.Tap(c, m.Y);
		}

		[Fact]
		public void BillsButtonListsTheUnpaidBillsAndRefreshReloads()
		{
			// b signs up last and is the current user, so the first bill comes from b.
			string[] a = run.SignUp(), b = run.SignUp();
			Issue(a[0], "30.00");
			As(a);
			BillsView view = OpenBills();
			Assert.Equal(new[] { new[] { b[0], "30.00", "обед" } }, Rows(view));

			Be(b);
			Issue(a[0], "12.50");
			Be(a);
			view = OpenBills();
			// The bill b issued meanwhile is not in the list yet, which still holds only one row.
			Assert.Single(Rows(view));
			run.Menu("Обновить");
			// After the refresh both bills are listed, the older 30.00 first.
			Assert.Equal(new[] { "30.00", "12.50" }, Rows(view).Select(r => r[1]));
		}

		[Fact]
		public void PayingABillTakesTheMoneyAndTheBillLeaves()
		{
			string[] a = run.SignUp(), b = run.SignUp();
			Issue(a[0], "30.00");
			As(a);
			BillsView view = OpenBills();
			// Row 0, popup item 0 pays; item 1 rejects.
			Choose(view, 0, 0);
			Assert.Equal("Счёт оплачен", run.LastMessage);
			Assert.Empty(Rows(view));
			// Paying takes the 30.00 bill from a's 100.00, leaving 70.00.
			Assert.Equal("70.00", Global.User.Balance.ToString());
		}

		[Fact]
		public void RejectingABillLeavesTheMoney()
		{
			string[] a = run.SignUp(), b = run.SignUp();
			Issue(a[0], "30.00");
			As(a);
			BillsView view = OpenBills();
			Choose(view, 0, 1);
			Assert.Equal("Счёт отменён.", run.LastMessage);
			Assert.Empty(Rows(view));
			Assert.Equal("100.00", Global.User.Balance.ToString());
		}

		[Fact]
		public void BillEditorRefusesABadNumberOrAmountAndSendsTheBillWithItsNotice()
		{
			string[] a = run.SignUp(), b = run.SignUp();
			Issue(null, "30.00");
			Assert.Equal("Неверно введены реквезиты.", run.LastMessage);
			// A well-formed number that no user has.
			Issue("9000000000", "30.00");
			Assert.Equal("Пользователь с таким номером не зарегистрирован", run.LastMessage);
			Issue(a[0], "0.00");
			Assert.Equal("Укажите сумму.", run.LastMessage);
			Issue(a[0], "30.00", true);
			Assert.Equal("Счёт успешно выставлен", run.LastMessage);
			Assert.IsType<BillsView>(run.Current);
			// run.Sms collects the SMS texts sent; with the notice chosen, a gets one naming b and
			// the amount.
			Assert.Contains("SMS to " + a[0] + ": bill from " + b[0] + " for 30.00", run.Sms.ToString());
		}

		/// <summary>Presses the button of the new-bill notice's window</summary>
		void Answer(string button)
		{
			Notification notice = ProgramRun.Get<Notification>(MainScreen.Instance, "notifyNewBill");
			Form window = null;
			// The notice's window field is set a while after sign-in, so this polls it up to 100
			// times at 50 ms, about 5 s.
			for (int i = 0; i < 100 && (window = run.Do(() => ProgramRun.Get<Form>(notice, "window"))) == null; i++)
				Thread.Sleep(50);
			// The window's first child holds the message text first and the button panel second.
			Assert.Contains("неоплаченные счета", run.Do(() => window.Controls[0].Controls[0].Text));
			run.Press(run.Do(() => window.Controls[0].Controls[1].Controls.Cast<Control>().First(c => c.Text == button)));
			// Either button hides the notice.
			Assert.False(notice.Visible);
		}

		[Fact]
		public void NewBillNoticeOpensTheBillsOrOnlyCloses()
		{
			string[] a = run.SignUp(), b = run.SignUp();
			Issue(a[0], "30.00");
			As(a);
			// "Просмотреть" opens the bills list with the one unpaid bill.
			Answer("Просмотреть");
			Assert.Single(Rows(Assert.IsType<BillsView>(run.Current)));

			Be(b);
			Issue(a[0], "5.00");
			As(a);
			// "Закрыть" only hides the notice and leaves the main screen current.
			Answer("Закрыть");
			Assert.IsType<MainScreen>(run.Current);
		}
	}
}
