/*
 * Tests of the reports screens, driven through the shared ProgramRun on the program's UI thread.
 * Each test signs up a fresh number and pays through the core's PaymentList. It then opens the
 * reports from the main screen's handler and PeriodSelector, and checks the list's rows, its
 * drawing, or the details screen a tapped row leads to. The last test draws cells straight into a
 * bitmap to check their widths and alignment. The run is shared with the rest of the "Program"
 * collection, so the current user and screens carry over, and each test starts with SignUp.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IXTADOR.Basics;
using IXTADOR.Core;
using IXTADOR.Interface.PPC;
using Xunit;

namespace IXTADOR.Tests
{
	/// <summary>
	/// Reports: the main screen's button, PeriodSelector, ReportsView (54) and PaymentBaseDetailer
	/// </summary>
	[Collection("Program")]
	public class ReportTests
	{
		/// <summary>
		/// The program run that xUnit hands, as one instance, to every class in the "Program"
		/// collection.
		/// </summary>
		readonly ProgramRun run;

		public ReportTests(ProgramRun run)
		{
			this.run = run;
		}

		/// <summary>
		/// Pays sum to the provider with that id on the UI thread, with modal wait screens as
		/// progress and no result handler.
		/// </summary>
		void Pay(int provider, string sum)
		{
			run.Do(delegate
			{
				// Global.Providers gives null for an id it does not hold, so the tree is fetched
				// from the server only the first time.
				if (Global.Providers[provider] == null)
					Global.Providers.GetServerProviders(ScreenManager.ShowModalWaitScreen, null, true);
				Payment pay = new Payment(null, Global.Providers[provider]);
				pay.Fields.Account.value = "9161234567";
				// From and To are set to the same sum, so no commission is added here.
				pay.FromAmount = pay.ToAmount = Money.Parse(sum);
				pay.GenerateTxn();
				PaymentList list = new PaymentList();
				list.Add(pay);
				list.Pay(ScreenManager.ShowModalWaitScreen, null);
			});
		}

		/// <summary>The reports button, then the period's item (0 today, 1 yesterday, 2 week), as at a fresh start</summary>
		BListView Open(int period)
		{
			// Sets the three static views of ReportsView to null, so the reports open as in a
			// freshly started program rather than showing what an earlier test in the shared run
			// left.
			foreach (string f in new[] { "repViewToday", "repViewYesterday", "repViewWeek" })
				typeof(ReportsView).GetField(f, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			// Needs the main screen to be current, as SignUp leaves it.
			run.Call(run.Current, "OnReportsActivate", null, EventArgs.Empty);
			PeriodSelector selector = Assert.IsType<PeriodSelector>(run.Current);
			// The period is the index of the selector's control, and Press raises its Click.
			run.Press(run.Do(() => selector.Controls[period]));
			// The rows live in the ListView inside the private "list" field of the reports view.
			return ProgramRun.Get<BListViewMaximus>(Assert.IsType<ReportsView>(run.Current), "list").ListView;
		}

		[Fact]
		public void PeriodWithoutPaymentsShowsTheEmptyListsText()
		{
			run.SignUp();
			// The payment is made today, so the list for yesterday (item 1) must stay empty.
			Pay(201, "10.00");
			BListView list = Open(1);
			Assert.Equal(0, list.BaseItems.Count);
			Assert.Equal("Нет платежей за данный период", list.NoItemsMessage);
		}

		[Fact]
		public void WeekListsThePaymentsWithNameAmountAndPaidColour()
		{
			run.SignUp();
			Pay(201, "15.50");
			Pay(202, "20.00");
			BListView list = Open(2);
			// Provider 202 is expected at 20.30, which is 20.00 × 1.015, the 1.5 commission its
			// provider entry carries. Provider 201 keeps 15.50. The rows are sorted, so their
			// order on screen does not matter.
			Assert.Equal(new[] { "Оператор А 15.50", "Оператор Б 20.30" }, list.BaseItems.Cast<BListItem>()
				.Select(i => i.Cells[1].Text + " " + i.Cells[2].Text).OrderBy(s => s));
			Bitmap shot = run.Do(delegate
			{
				Bitmap b = new Bitmap(list.Width, list.Height);
				list.DrawToBitmap(b, new Rectangle(0, 0, b.Width, b.Height));
				return b;
			});
			// Samples the middle column, 3 pixels below one item height.
			Color row = shot.GetPixel(list.Width / 2, list.ItemHeight + 3), paid = VisualStyle.PaymentPayed;
			// The three channel differences are summed, so, for example, a pixel 10 off in each
			// channel reaches 30 and fails.
			Assert.True(Math.Abs(row.R - paid.R) + Math.Abs(row.G - paid.G) + Math.Abs(row.B - paid.B) < 30, row.ToString());
		}

		[Fact]
		public void TappedRowOpensTheDetailsOfItsPayment()
		{
			run.SignUp();
			Pay(201, "12.00");
			BListView list = Open(0);
			// Counts selection changes raised by the tap below.
			int changed = 0;
			run.Do(() => list.SelectedIndexChanged += delegate { changed++; });
			// The tap lands at x 20, half an item height down.
			MouseEventArgs tap = new MouseEventArgs(MouseButtons.Left, 1, 20, list.ItemHeight / 2, 0);
			run.Call(list, "OnMouseDown", tap);
			run.Call(list, "OnMouseUp", tap);
			// the list sits under the header; the tap on its first row changes the selection
			Assert.Equal(1, changed);
			PaymentBaseDetailer details = Assert.IsType<PaymentBaseDetailer>(run.Current);
			// Each ParamVal in the details' private "contents" gives one line, its param followed
			// by its val.
			string[] lines = run.Do(() => ProgramRun.Get<ScrollableControl>(details, "contents").Controls.Cast<ParamVal>()
				.Select(p => p.param + p.val).ToArray());
			Assert.Contains("Провайдер: Оператор А", lines);
			Assert.Contains("Номер счета/телефона: 9161234567", lines);
			// The trailing space is part of the expected text.
			Assert.Contains("Зачислено: 12 руб. ", lines);
			Assert.Contains("Статус: Проведен", lines);
		}

		/// <summary>Whether a pixel darker than the white ground lies in the columns [from, to) of the shot</summary>
		static bool Drawn(Bitmap shot, int from, int to)
		{
			// Scans column by column and stops at the first pixel whose HSL brightness (0 black, 1
			// white) is under 0.5. An empty range, from ≥ to, gives false.
			for (int x = from; x < to; x++)
				for (int y = 0; y < shot.Height; y++)
					if (shot.GetPixel(x, y).GetBrightness() < 0.5f)
						return true;
			return false;
		}

		[Fact]
		public void LastCellOfARowFillsTheRowAndLeftAlignedTextIsDrawnInItsCell()
		{
			// The row is 200 wide. Only the first cell gets a Ratio, of 50, so the second takes
			// what remains.
			Bitmap shot = new Bitmap(200, 24);
			BListItem row = new BListItem();
			Cell half = new Cell("Оператор"), rest = new Cell("12.00"), left = new Cell("Сумма");
			half.Ratio = 50;
			row.Cells.Add(half);
			row.Cells.Add(rest);
			left.TextAlignment = Alignment.Left;
			run.Do(delegate
			{
				using (Graphics g = Graphics.FromImage(shot))
				{
					// Drawing the row lays out the cells' widths. The bitmap is then cleared to
					// white, because a new Bitmap is transparent black with brightness 0, and
					// Drawn would count every pixel of it.
					row.Draw(new PaintEventArgs(g, new Rectangle(0, 0, 200, 24)));
					g.Clear(Color.White);
					left.Draw(new PaintEventArgs(g, new Rectangle(60, 0, 100, 24)));
				}
			});
			// 200 less the half of 100 and 3 of padding
			Assert.Equal(97, rest.Width);
			// The left-aligned cell spans x 60 to 160, so its text must fall inside and nothing
			// may fall to its left.
			Assert.True(Drawn(shot, 60, 160), "no text in the cell");
			Assert.False(Drawn(shot, 0, 60), "text left of the cell");
		}
	}
}
