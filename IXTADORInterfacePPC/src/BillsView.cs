/*
 * Lists the unpaid bills held in a BillList, one row per bill, and lets the user pay or reject the
 * selected one through a popup menu, reload from the server from the main menu, or open a bill
 * editor. A shared instance is built by Create, which downloads the bills first, and Instance
 * reloads it when BillList.NewUnpayedBillsExist is set. RefreshList clears that flag after
 * rebuilding the rows. Pay and reject each send a one-element BillList to the server and drop the
 * bill locally only on a successful reply.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using IXTADOR.Core;
using IXTADOR.Basics;
using IXTADOR.Net;

namespace IXTADOR.Interface.PPC
{
	public class BillsView:TypicalScreen
	{
		#region Static Fields
		/// <summary>
		/// Cached screen returned by Instance. It stays null while Create keeps failing, so each
		/// access retries.
		/// </summary>
		private static BillsView instance;
		#endregion



		#region Private
		private BillList bills;
		#endregion

		#region	Items

		BListViewMaximus list=new BListViewMaximus();
		BPopupMenu menu=new BPopupMenu();
		#endregion

		public BillsView(BillList bills)
		{
			this.bills = bills;
			InitItems();
			list.ListView.NoItemsMessage="Нет неоплаченных счетов";
			RefreshList();
		}

		#region InitItems

		ArrangementControl buttons;
		#endregion

		private void InitItems()
		{
			BMenuItem bmi=new BMenuItem("Оплатить");
			bmi.Click+=new EventHandler(OnPay);
			list.Menu.Add(bmi);
			bmi=new BMenuItem("Отклонить");
			bmi.Click+=new EventHandler(OnReject);
			list.Menu.Add(bmi);

		}

		/// <summary>
		/// Rebuilds the header and all rows from bills. Each row keeps its Bill in Tag so the menu
		/// handlers can recover it.
		/// </summary>
		public void RefreshList()
		{
			list.ListView.Clear();
			list.Header.Cells.Clear();
			Cell c=new Cell("Счёт от");
			list.Header.Cells.Add(c);
			c=new Cell("Сумма");
			list.Header.Cells.Add(c);
			c=new Cell("Комментарий");
			list.Header.Cells.Add(c);
			this.Controls.Add(list);

			Graphics g=this.CreateGraphics();
			foreach (Bill bill in bills)
			{
				BListItem bli=new BListItem();

                // from account
                c = new Cell(bill.FromAccount.value);
				bli.Cells.Add(c);
				c=new Cell(bill.ToAmount.ToString());
				bli.Cells.Add(c);
				
                // comment
				bli.Cells.Add(new Cell(bill.Comment));
				bli.Tag=bill;
	
				list.ListView.Add(bli);
			}
			g.Dispose();
			list.ListView.ResizeColumns();
			list.ListView.RefreshItems();

			// Marks the current bills as shown, so Instance skips the reload until the flag is set
			// again.
			BillList.NewUnpayedBillsExist=false;
		}

		public BillList Bills
		{
			get { return bills; }
			set
			{
				// Only a different list reference triggers a rebuild; assigning the same list
				// again does nothing.
				if(this.bills != value)
				{
					this.bills = value;
					RefreshList();
				}
			}
		}

		
		private void OnReject(object sender, EventArgs e)
		{
			if(list.ListView.SelectedItem==null)
				return;

			Bill b=list.ListView.SelectedItem.Tag as Bill;

			BillList l=new BillList();
			l.Add(b);
			l.RejectBills(
				new ProgressDelegate(
					ScreenManager.ShowModalWaitScreen), 
					new ProtocolHandler(
						delegate(object o, ProtocolResultEventArgs pe)
						{
							// Only an OK protocol state with result code 0 removes the bill. In
							// every case the list is redrawn and the server message shown.
							if(pe.ProtocolState==ProtocolState.OK &&
								pe.ResultCode==0)
							{
								// remove from list!
								bills.Remove(b);
							}
							RefreshList();
							ScreenManager.ShowMessageBox(pe.Message);
						}));

		}

		private void OnPay(object sender, EventArgs e)
		{
			if(list.ListView.SelectedItem==null)
				return;

			Bill b=list.ListView.SelectedItem.Tag as Bill;

			BillList l=new BillList();
			l.Add(b);
			// Unlike rejecting, payment uses the wait screen that cannot be cancelled.
			l.PayBillsToServer(
                new ProgressDelegate(
                    ScreenManager.ShowModalWaitScreenUncancellable), 
			                    new ProtocolHandler(
					delegate(object o, ProtocolResultEventArgs pe)
					{
						if(pe.ProtocolState==ProtocolState.OK &&
							pe.ResultCode==0)
						{
							// remove from list!
							bills.Remove(b);
						}
						RefreshList();
						ScreenManager.ShowMessageBox(pe.Message);
					}));
		}

		public void ForceReload(object sender, EventArgs e)
		{
			bills = new IXTADOR.Basics.BillList();
			bills.GetUnpayedBillsFromServer(
                new ProgressDelegate(
                    ScreenManager.ShowModalWaitScreen), new ProtocolHandler(
				delegate(object o, ProtocolResultEventArgs pe)
				{
					ScreenManager.ShowMessageBox(pe.Message);
					
				}));
			RefreshList();

		}


		#region	overrides
		private void OnCreateBill(object sender, System.EventArgs e)
		{
            try
            {
				
                System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
                System.Windows.Forms.Cursor.Show(); // Have to do this all the time! 
                
				// Any exception thrown while opening the editor is discarded, and finally restores
				// the default cursor either way.
				ScreenManager.GoForward(new BillEditor(new Bill()));
            }
            catch
            {
			}
            finally
            {
				System.Windows.Forms.Cursor.Current = Cursors.Default;
			}
		}

		public override string HeaderText
		{
			get {return "Счета к оплате";}
			set { }
		}

		protected override ArrangementControl Buttons
		{
			get
			{
				if(buttons==null)
				{
					buttons=new ArrangementControl();
					AlphaImageControl aic=new AlphaImageControl("schet_actv.png", "schet_psv.png");
					aic.Click+=new EventHandler(OnCreateBill);
					buttons.Controls.Add(aic);
				}
				return buttons;
			}
		}

		protected override Control Contents
		{
			get
			{
				return list;
			}
		}

		#region Menu
		System.Windows.Forms.MenuItem miRefresh;
		public override MainMenu Menu
		{
			get
			{
				// The Refresh item is added to the base menu only on first access, guarded by
				// miRefresh.
				if(miRefresh==null)
				{
					miRefresh=new MenuItem();
					miRefresh.Text="Обновить";
					miRefresh.Click+=new EventHandler(ForceReload);
					base.Menu.MenuItems.Add(miRefresh);
				}
				return base.Menu;
			}
		}

		#endregion



		
		#endregion
		public static BillsView Create()
		{
			bool ok=false;

			BillList bl=new BillList();
			bl.GetUnpayedBillsFromServer(
				new ProgressDelegate(ScreenManager.ShowModalWaitScreen),
				new ProtocolHandler(delegate(object o, ProtocolResultEventArgs pe)
				{
					if(pe.ProtocolState==ProtocolState.OK &&
						pe.ResultCode==0)
					{
						ok=true;
					}
					ScreenManager.ShowMessageBox(pe.Message);
				}));

			// ok is read right after the call returns, so the screen is built only if the handler
			// has already reported OK with code 0; otherwise null is returned.
			if(!ok)
				return null;
			return new BillsView(bl);
		}
	
		public static BillsView Instance
		{
			get
			{
				if(instance == null)
				{
					instance = Create();
				}
				else
				{
					// An existing screen is reloaded in place rather than replaced.
					if(BillList.NewUnpayedBillsExist)
						instance.ForceReload(null, EventArgs.Empty);
				}
					
				return instance;
			}
		}


		public override ContentsResizeMode ResizeMode
		{
			get	{ return IXTADOR.Interface.PPC.TypicalScreen.ContentsResizeMode.None; }
			set {  }
		}



	}
}
