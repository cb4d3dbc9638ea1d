/*
 * Acts as the home screen: a grid of image buttons that open the payments, bills, reports, talk,
 * settings and info screens, plus a menu with exit and a balance item. The single instance is
 * built on first access to Instance, which first shows the main form and attaches static handlers
 * for balance changes, new unpaid bills and new messages. Those handlers update the shared balance
 * item or pop up HTML notifications. The response handlers read back the pop-up buttons to jump to
 * the bills or messages screen. OnShow can log the user in and, when due, check for, download and
 * launch an update.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using IXTADOR.Core;
using IXTADOR.Basics;
using Microsoft.WindowsCE.Forms;
using Microsoft.WindowsCE;
namespace IXTADOR.Interface.PPC
{
	public class MainScreen : System.Windows.Forms.Control, IAScreenable
	{
		private System.Windows.Forms.MainMenu mainMenu;

		private static MainScreen instance;

		private ArrangementControl butView;

		#region Singleton
		/// <summary>
		/// Setup runs before the constructor, so the form is visible and the handlers are attached
		/// before the screen exists. If anything throws, the error is logged, instance stays null
		/// and null is returned, so the next access runs the whole setup again.
		/// </summary>
		public static MainScreen Instance
		{
			get
			{
				if(instance == null)
				{
					try
					{
						Cursor.Current = Cursors.WaitCursor;
						Cursor.Show();
						ScreenManager.MainForm.WindowState = Global.User.Config.showSysHeader ? FormWindowState.Normal : FormWindowState.Maximized;
						ScreenManager.MainForm.Show();

						// This text stays until Menu builds the item with the current balance or
						// BalanceChanged updates it.
						miBalance.Text = "Баланс";

						Global.User.BalanceChanged += new EventHandler(User_BalanceChanged);
						BillList.NewUnpayedBills += new EventHandler(BillList_NewUnpayedBills);
						UserMessages.NewMessage += new EventHandler(UserMessages_NewMessage);
						notifyNewBill.ResponseSubmitted += new ResponseSubmittedEventHandler(notifyNewBill_ResponseSubmitted);
						notifyNewMessage.ResponseSubmitted += new ResponseSubmittedEventHandler(notifyNewMessage_ResponseSubmitted);

						// Leaving a screen through ScreenManager hides both pop-ups. Cancel is set
						// to false, so this handler never blocks going back.
						ScreenManager.BeginGoBack += new CancelEventHandler(delegate (object sender, CancelEventArgs cea)
						{
							notifyNewBill.Visible = false;
							notifyNewMessage.Visible = false;
							cea.Cancel = false;
						});

						instance = new MainScreen();
					}
					catch(Exception ex) 
					{ 
						Global.Log("[MainScreen]", ex, "");
					}
					finally
					{
						Cursor.Current = Cursors.Default;
					}
				}
				return instance;
			}
		}

		/// <summary>
		/// On finalization both pop-ups are hidden, and any exception from hiding them is
		/// swallowed.
		/// </summary>
		~MainScreen()
		{
			try
			{
				notifyNewBill.Visible = false;
				notifyNewMessage.Visible = false;
			}
			catch{}
		}
		#endregion

		#region Notifications
		/// <summary>
		/// The notifications and the balance item are static so the static handlers, attached once
		/// in Instance, can reach them without an instance.
		/// </summary>
		private static Notification notifyNewBill = new Notification();
		private static Notification notifyNewMessage = new Notification();
		private static MenuItem miBalance = new MenuItem();
		#endregion

		#region Creation
		protected MainScreen()
		{
			this.butView = new ArrangementControl(Device.isVGA);
			CreateScreenItems();
			Controls.Add(butView);
		}
		public void OnShow()
		{
			// With autoEnter set, login starts at once behind a modal wait screen, and its result
			// message is shown whatever the outcome.
			if(Global.User.Config.autoEnter)
			{
				Global.User.Enter(
					new ProgressDelegate(ScreenManager.ShowModalWaitScreen), 
					delegate(object o, IXTADOR.Net.ProtocolResultEventArgs e)
				{
					ScreenManager.ShowMessageBox(e.Message);
					return;
				});
			}
			//serve updates
			if(Global.User.Config.checkForUpdates 
				&& Global.User.Config.lastUpdate.AddDays(Global.User.Config.updatePeriod) <= DateTime.Now)
			{
				// This runs only when checking is enabled and lastUpdate plus updatePeriod days is
				// not later than now. With a period of 7, a check happens once seven days have
				// passed since the last successful one.
				IXTADOR.Net.Updater updater = new IXTADOR.Net.Updater();
				updater.CheckToUpdate(new ProgressDelegate(ScreenManager.ShowModalWaitScreen), 
					delegate (object o, IXTADOR.Net.UpdateResultEventArgs args) 
					{
						ScreenManager.ShowMessageBox(args.Message);
						// lastUpdate advances only on a check that neither failed nor was
						// cancelled, so after a failed check the next due OnShow checks again.
						if(args.Exception == null && !args.IsCancel)
						{
							Global.User.Config.lastUpdate = DateTime.Now;
							// An offer is made only when the server version is newer than the
							// running one. The message adds the release date and comment only when
							// they are set.
							if(args.VersionInfo.version > Global.Version)
							{
								StringBuilder sb = new StringBuilder();
								sb.Append("Обнаружена новая версия ");
								sb.Append(args.VersionInfo.version.ToString());
								if(args.VersionInfo.releaseDate != DateTime.MinValue)
								{
									sb.Append("\nот " + args.VersionInfo.releaseDate.ToShortDateString());
								}
								if(args.VersionInfo.comment != string.Empty)
								{
									sb.Append("\n" + args.VersionInfo.comment);
								}
								sb.Append("\nЗагрузить новую версию?");
								DialogResult dlg = ScreenManager.ShowMessageBox(sb.ToString(), "Обновление", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
								if(dlg == DialogResult.Yes)
								{
									updater.DownloadDistrib(new ProgressDelegate(ScreenManager.ShowModalWaitScreen), delegate(object obj, IXTADOR.Net.NetworkResultEventArgs netArgs)
									{
										ScreenManager.ShowMessageBox(netArgs.Message);
										if(netArgs.Exception == null && !netArgs.IsCancel)
										{
											dlg = ScreenManager.ShowMessageBox(
												"Приложение успешно загружено в "+Global.AppPath+". Установить сейчас?", 
												"", 
												MessageBoxButtons.YesNo, 
												MessageBoxIcon.Question, 
												MessageBoxDefaultButton.Button1
											);
											if(dlg == DialogResult.Yes)
											{
												// Before launch, settings are saved and plugins
												// stopped. The package is run from AppPath under the
												// file name taken from CAB_URL. Errors from starting
												// it are ignored, and the application exits either
												// way.
												Global.SaveSettings();
												Global.Plugins.StopPlugins();
												try
												{
													Device.Execute(System.IO.Path.Combine(Global.AppPath, System.IO.Path.GetFileName(IXTADOR.Net.Updater.CAB_URL.ToString())));
												}
												catch {}
												Application.Exit();
											}
										}
									}
									);
								}
							}
						}
				}
				); 
			}
		}
		#endregion
		#region Screen Items
		/// <summary>
		/// Adds the six home buttons in display order. The settings and info buttons are given the
		/// talk button's size.
		/// </summary>
		private void CreateScreenItems()
		{

			AlphaImageControl payBut = new AlphaImageControl("payment_actv.png", "payment_psv.png");
			payBut.Click += new EventHandler(OnFavorites);
			this.butView.Controls.Add(payBut);

			AlphaImageControl bills = new AlphaImageControl("bills_actv.png", "bills_psv.png");
			bills.Click += new EventHandler(OnBillsActivate);
			this.butView.Controls.Add(bills);

			AlphaImageControl reports = new AlphaImageControl("reports_actv.png", "reports_psv.png");
			reports.Click += new EventHandler(OnReportsActivate);
			this.butView.Controls.Add(reports);

			AlphaImageControl miTalk = new AlphaImageControl("relation_actv.png", "relation_psv.png");
			miTalk.Click += new EventHandler(OnTalkActivate);
			this.butView.Controls.Add(miTalk);

			AlphaImageControl miSettings = new AlphaImageControl("settings_actv.png", "settings_psv.png");
			miSettings.Click += new EventHandler(OnSettingsActivate);
			miSettings.Size = miTalk.Size;
			this.butView.Controls.Add(miSettings);

			AlphaImageControl miInfo = new AlphaImageControl("info_actv.png", "info_psv.png");
			miInfo.Click += new EventHandler(OnInfoActivate);
			miInfo.Size = miTalk.Size;
			this.butView.Controls.Add(miInfo);
			this.butView.PilotSize = new Size(120, 80);
		}

		public virtual void OnFavorites(object sender, EventArgs e)
		{
			PaymentController.ViewsController.StartNormal();
		}

		public virtual void OnReportsActivate(object sender, EventArgs e)
		{
			ScreenManager.GoForward(PeriodSelector.Instance);
		}

		public virtual void OnBillsActivate(object sender, EventArgs e)
		{
			ScreenManager.GoForward(BillsView.Instance);
		}

		public virtual void OnTalkActivate(object sender, EventArgs e)
		{
			ScreenManager.GoForward(new TalkMenu());
		}

		public virtual void OnSettingsActivate(object sender, EventArgs e)
		{
			ScreenManager.GoForward(new SettingsMenu());
		}

		public virtual void OnInfoActivate(object sender, EventArgs e)
		{
			ScreenManager.GoForward(new InfoMenu());
		}
		public virtual void OnExit(object sender, EventArgs e)
		{
			ScreenManager.MainForm.Close();
		}
		#endregion

		#region IScreenable Members

		/// <summary>
		/// Built once with exit, a separator, then the shared balance item showing the current
		/// balance. Its Click handler is attached only on this first build.
		/// </summary>
		public virtual MainMenu Menu
		{
			get
			{
				if (mainMenu == null)
				{
					mainMenu = new MainMenu();
					MenuItem exitMenuItem = new MenuItem();
					exitMenuItem.Text = "Выход";
					exitMenuItem.Click += new EventHandler(OnExit);
					mainMenu.MenuItems.Add(exitMenuItem);
					MenuItem separator = new MenuItem();
					separator.Text = "-";
					mainMenu.MenuItems.Add(separator);
					miBalance.Text = "Баланс: " + Global.User.Balance.ToString() + " р.";
					miBalance.Click += new EventHandler(this.OnGetBalance);
					mainMenu.MenuItems.Add(miBalance);
				}
				return mainMenu;
			}
		}

		public Control Control
		{
			get { return this; }
		}
		#endregion
		#region ISipScreenable
		public bool HandleSip
		{
			get
			{
				return false;
			}
		}
		#endregion
		#region Event Work
		/// <summary>
		/// The first character after '?' in the response decides the action. For a response such as
		/// "notify?S=..." act is "S" and the messages screen opens; any other character only closes
		/// the pop-up. Without a '?', IndexOf gives -1, so the first character of the response is
		/// used.
		/// </summary>
		private static void notifyNewMessage_ResponseSubmitted(object sender, ResponseSubmittedEventArgs e)
		{
			notifyNewMessage.Visible = false;
			ScreenManager.RefreshForm();
			string str = e.Response;
			string act = str.Substring(str.IndexOf('?')+1, 1);
			if(act == "S")
			{
				ScreenManager.GoForward(UserMessagesView.Instance);
			}
		}

		private static void notifyNewBill_ResponseSubmitted(object sender, ResponseSubmittedEventArgs e)
		{
			// This is handled the same way as for messages, but "S" opens the bills screen.
			notifyNewBill.Visible = false;
			ScreenManager.RefreshForm();
			string str = e.Response;
			string act = str.Substring(str.IndexOf('?')+1, 1);
			if(act == "S")
			{
				ScreenManager.GoForward(BillsView.Instance);
			}
		}
		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			// butView is assigned in the constructor body, so a resize raised before that finds it
			// null.
			if(butView!=null)
			{
				butView.Bounds = ClientRectangle;
			}
		}
		#endregion
		#region Menu Items
		private void OnGetBalance(object sender, EventArgs e)
		{
			// Asks the server for the balance behind a modal wait screen and shows the reply
			// message.
			Global.User.GetBalanceFromServer(new ProgressDelegate(ScreenManager.ShowModalWaitScreen), delegate(object o, IXTADOR.Net.ProtocolResultEventArgs pe)
			{
				ScreenManager.ShowMessageBox(pe.Message);
			});
		}
		#endregion
		#region Statics
		private static void User_BalanceChanged(object sender, EventArgs e)
		{
			MainScreen.miBalance.Text = "Баланс: " + Global.User.Balance + " р.";
		}

		private static void BillList_NewUnpayedBills(object sender, EventArgs e)
		{
			// Does nothing when notifications are off. Otherwise it fills the pop-up with an HTML
			// form whose submit buttons C and S come back to notifyNewBill_ResponseSubmitted.
			if(!Global.User.Config.Notify) return;
			notifyNewBill.Caption = "QIWI";
			notifyNewBill.Icon = ResourceManager.LoadIcon("QIWI16.ico");
			StringBuilder sb = new StringBuilder();
			sb.Append("<html><body>");
			sb.Append("<font>У Вас неоплаченные счета!</font>");
			sb.Append("&nbsp;&nbsp;&nbsp;&nbsp;");
			sb.Append("<br><form method=\"GET\" action=notify>");
			sb.Append("<input type=submit name='C' value='  Закрыть  '>");

			sb.Append("<input type=submit name='S' value='  Просмотреть  '>");
			sb.Append("</body></html>");
			notifyNewBill.Text = sb.ToString();
			notifyNewBill.Visible = true;
		}

		private static void UserMessages_NewMessage(object sender, EventArgs e)
		{
			// Builds the same pop-up as for bills but with the new-message text, and
			// notifyNewMessage_ResponseSubmitted answers it.
			if(!Global.User.Config.Notify) return;
			notifyNewMessage.Caption = "QIWI";
			notifyNewMessage.Icon = ResourceManager.LoadIcon("QIWI16.ico");
			StringBuilder sb = new StringBuilder();
			sb.Append("<html><body>");
			sb.Append("<font>У Вас новое сообщение!</font>");
			sb.Append("&nbsp;&nbsp;&nbsp;&nbsp;");
			sb.Append("<br><form method=\"GET\" action=notify>");
			sb.Append("<input type=submit name='C' value='  Закрыть  '>");

			sb.Append("<input type=submit name='S' value='  Просмотреть  '>");
			sb.Append("</body></html>");
			notifyNewMessage.Text = sb.ToString();
			notifyNewMessage.Visible = true;
		}
		#endregion
	}
}
