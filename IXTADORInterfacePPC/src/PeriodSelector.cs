/*
 * Offers a one-column choice of today, yesterday or week reports, with each button opening the
 * matching ReportsView. A Back menu item returns to the previous screen.
 */
using	System;
using	System.Windows.Forms;
using	IXTADOR.Core;
using	IXTADOR.Basics;

namespace IXTADOR.Interface.PPC
{
	public class PeriodSelector : ArrangementControl, ISipScreenable, IScreenable
	{
		private static PeriodSelector instance;
		private MainMenu mainMenu;
		#region Singleton
		/// <summary>
		/// Created once on first access. Exceptions from construction are swallowed and instance
		/// stays null, so callers can receive null and later accesses try again.
		/// </summary>
		public static PeriodSelector Instance
		{
			get
			{
				if(instance == null)
				{
					try
					{
						Cursor.Current = Cursors.WaitCursor;
						Cursor.Show();
						instance = new PeriodSelector();
					}
					catch {}
					finally
					{
						Cursor.Current = Cursors.Default;
					}
				}
				return instance;
			}
		}
		#endregion

		public PeriodSelector()
		{
			// OneColumn stacks the three buttons in a single column.
			this.OneColumn = true;

			AlphaImageControl item = new AlphaImageControl("today_actv.png", "today_psv.png", "За сегодня");
			// CreateReports returns the cached view for this period if one exists, so repeat taps
			// reuse it without reloading.
			item.Click += new EventHandler(delegate (object sender, EventArgs e)
			{
				ScreenManager.GoForward(ReportsView.CreateReports(PaymentList.Period.Today));
			});
			Controls.Add(item);

			item = new AlphaImageControl("yesturday_actv.png", "yesturday_psv.png", "За вчера");
			item.Click += new EventHandler(delegate (object sender, EventArgs e)
			{
				ScreenManager.GoForward(ReportsView.CreateReports(PaymentList.Period.Yesterday));
			});
			Controls.Add(item);

			item = new AlphaImageControl("week_actv.png", "week_psv.png", "За неделю");
			item.Click += new EventHandler(delegate (object sender, EventArgs e)
			{
				ScreenManager.GoForward(ReportsView.CreateReports(PaymentList.Period.Week));
			});
			Controls.Add(item);
		}

		#region Menu
		private void OnBack(object sender, EventArgs e)
		{
			ScreenManager.GoBack();
		}
		#endregion

		#region ISipScreenable Members

		public bool HandleSip
		{
			get
			{
				return false;
			}
		}

		#endregion

		#region IScreenable Members

		/// <summary>
		/// Built once with a single Back item that calls ScreenManager.GoBack.
		/// </summary>
		public MainMenu Menu
		{
			get
			{
				if(mainMenu == null)
				{
					mainMenu = new MainMenu();
					MenuItem exitMenuItem = new MenuItem();
					exitMenuItem.Text = "Назад";
					exitMenuItem.Click += new EventHandler(OnBack);

					mainMenu.MenuItems.Add(exitMenuItem);
				}
				return mainMenu;
			}
		}

		public Control Control
		{
			get { return this; }
		}

		public void OnShow()
		{

		}

		#endregion
	}
}
