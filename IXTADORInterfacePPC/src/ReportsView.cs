/*
 * Lists the payments of one period with a direction icon, provider name and amount. Each row is
 * coloured by payment state, and activating a row opens a detail screen. CreateReports keeps one
 * view per period in static fields and loads payments from the server only when no view exists yet
 * for that period. The Refresh menu item reloads and redraws the list in place.
 */
using	System;
using	System.Drawing;
using	System.Windows.Forms;
using	IXTADOR.Core;
using	IXTADOR.Basics;
using	Microsoft.WindowsCE.Forms;

namespace IXTADOR.Interface.PPC
{
	public class ReportsView : TypicalScreen, IScreenable
	{
		private BListViewMaximus list = new BListViewMaximus();
		private PaymentList pays;
		private PaymentList.Period period;
		private MenuItem miRefresh;
		private static ReportsView repViewToday;
		private static ReportsView repViewYesterday;
		private static ReportsView repViewWeek;

		public ReportsView(PaymentList.Period period, PaymentList pays)
		{
			this.period = period;
			this.pays = pays;
			list.ListView.ItemActivate += new EventHandler(OnItemActivate);
			list.ListView.DrawItem += new DrawItemEventHandler(this.ListView_DrawItem);
			list.ListView.NoItemsMessage = "Нет платежей за данный период";
			InitList();
			RefreshList();
		}
		/// <summary>
		/// The header columns match the row cells built in RefreshList: an untitled 15-pixel icon
		/// column, then provider, then amount.
		/// </summary>
		public void InitList()
		{
			Cell c;
			c = new Cell();
			c.Width = 15;
			list.Header.Cells.Add(c);
			c = new Cell("Провайдер");
			list.Header.Cells.Add(c);
			c = new Cell("Сумма");
			list.Header.Cells.Add(c);
		}
		protected virtual void RefreshList()
		{
			list.ListView.Clear();
			Money sum;
			// Direction 0 gets the incoming icon and any other value the outgoing one. The amount
			// shown is FromAmount in both cases.
			foreach(Payment pay in pays)
			{
				sum = pay.FromAmount;
				BListItem lvi = new BListItem();
				Cell cell = new Cell();
				if(pay.Direction == 0)
				{
					cell.Bitmap = ResourceManager.LoadBitmap("payinc_actv.png");
				}
				else
				{
					cell.Bitmap = ResourceManager.LoadBitmap("payout_actv.png");
				}

				cell.Width = cell.Bitmap.Width;
				lvi.Cells.Add(cell);
				cell = new Cell(pay.Recipient.name);
				lvi.Cells.Add(cell);
				cell = new Cell(sum.ToString());
				lvi.Cells.Add(cell);
				// The payment is kept on the row for OnItemActivate and ListView_DrawItem.
				lvi.Tag = pay;
				list.ListView.Add(lvi);
			}
			list.ListView.ResizeColumns();
			list.ListView.RefreshItems();
		}
		public virtual void ForceRefresh(object sender, EventArgs e)
		{
			PaymentList loaded = new PaymentList();
			loaded.GetReports(new ProgressDelegate(ScreenManager.ShowModalWaitScreen), delegate(object o, Net.ProtocolResultEventArgs pe)
			{
				ScreenManager.ShowMessageBox(pe.Message);
				// The shown payments are replaced only by a list that did load.
				if(pe.ProtocolState==Net.ProtocolState.OK && pe.ResultCode == 0) pays = loaded;
			}, period);
			// The list is rebuilt from whatever pays holds after the load, so on failure the old
			// rows are shown again.
			RefreshList();
		}
		protected virtual void OnItemActivate(object sender, EventArgs e)
		{
			// With no selection this does nothing. Otherwise it opens the selected payment's
			// details behind a wait cursor, shows any error as a message and resets the cursor.
			if(list.ListView.SelectedItem == null) return;
			Payment pay = (Payment)list.ListView.SelectedItem.Tag;
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				Cursor.Show();
				ScreenManager.GoForward(new PaymentBaseDetailer(pay));
			}
			catch(Exception ex) {
				ScreenManager.ShowMessageBox(ex.Message);
			}
			finally {
				Cursor.Current = Cursors.Default;
			}
		}

		#region Painting
		private void ListView_DrawItem(object sender, DrawItemEventArgs e)
		{
			Payment pay = null;
			// Indexes outside the item list are ignored, and nothing is drawn for them.
			if(e.Index > -1 && e.Index < list.ListView.BaseItems.Count)
			{
				pay = ((BListItem)list.ListView.BaseItems[e.Index]).Tag as Payment;
			}
			else
			{
				return;
			}
			Color color = Color.Empty;
			Color colorDown = VisualStyle.BListSelectedItemColor2;
			// Row colour follows payment state; unknown states are drawn like Processing.
			switch(pay.State)
			{
				case PaymentState.Processing: color = VisualStyle.PaymentProcessing; break;
				case PaymentState.WaitSms: color = VisualStyle.PaymentWaitSms; break;
				case PaymentState.Payed: color = VisualStyle.PaymentPayed; break;
				case PaymentState.Fail: color = VisualStyle.PaymentFail; break;
				default: color = VisualStyle.PaymentProcessing; break;
			}
			// Selected rows shade from the state colour to the selection colour and get a focus
			// rectangle. Other rows shade to the state colour darkened by 10 per channel, for
			// example 200,220,240 to 190,210,230.
			if(e.State == DrawItemState.Selected) {
				e.DrawGradientBackground(color, colorDown);
				e.DrawFocusRectangle();
			}
			else {
				e.DrawGradientBackground(
					color,
					Color.FromArgb(color.R-10, color.G-10, color.B-10)
				);
			}
		}
		#endregion

		#region Overrides
		public override MainMenu Menu
		{
			get
			{
				// The Refresh item is added to the base menu only on first access, guarded by
				// miRefresh.
				if(miRefresh==null)
				{
					miRefresh = new MenuItem();
					miRefresh.Text = "Обновить";
					miRefresh.Click += new EventHandler(ForceRefresh);
					base.Menu.MenuItems.Add(miRefresh);
				}
				return base.Menu;
			}
		}
		public override string HeaderText
		{
			get{return "Отчёты";}
			set{}
		}
		protected override Control Contents
		{
			get{return list;}
		}
		protected override ArrangementControl Buttons
		{
			get{ return null;}
		}
		#endregion
		#region Static Rep
		public static ReportsView CreateReports(PaymentList.Period pperiod)
		{
			// A cached view for the period is returned at once, with no server call.
			switch(pperiod)
			{
				case PaymentList.Period.Week: if(repViewWeek!=null) return repViewWeek; break;
				case PaymentList.Period.Yesterday: if(repViewYesterday!=null) return repViewYesterday; break;
				case PaymentList.Period.Today: if(repViewToday!=null) return repViewToday; break;
			}
			// ok is read right after GetReports returns. A view is built and cached only if the
			// callback has already reported an OK protocol state and a zero result code. Otherwise
			// null is returned and nothing is cached.
			bool ok = false;
			PaymentList pays = new PaymentList();
			pays.GetReports(new ProgressDelegate(ScreenManager.ShowModalWaitScreen), delegate(object o, Net.ProtocolResultEventArgs e)
			{
				ScreenManager.ShowMessageBox(e.Message);
				if(e.ProtocolState==Net.ProtocolState.OK && e.ResultCode == 0) ok = true;
			}, pperiod);
			if(ok)
			{
				ReportsView rv = new ReportsView(pperiod, pays);
				switch(pperiod)
				{
					case PaymentList.Period.Week: repViewWeek = rv; break;
					case PaymentList.Period.Yesterday: repViewYesterday = rv; break;
					case PaymentList.Period.Today: repViewToday = rv; break;
				}
				return rv;
			}
			else return null;
		}
		public override ContentsResizeMode ResizeMode
		{
		    get {return ContentsResizeMode.None;}
		    set {}
		}
		#endregion
	}
}
