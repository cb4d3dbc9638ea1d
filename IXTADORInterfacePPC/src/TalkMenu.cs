/*
 * Menu of four image buttons. SMS starts a chain of editor screens, the account and joke buttons
 * reuse single shared instances, and call opens a new screen. A back menu item pops this menu, and
 * the layout switches to one column in portrait.
 */
using System;
using System.IO;
using System.Drawing.Imaging;
using System.Windows.Forms;
using IXTADOR.Core;
using IXTADOR.Basics;
using IXTADOR.Basics.Jokes;
using IXTADOR.Net;

namespace IXTADOR.Interface.PPC{
	public class TalkMenu: ArrangementControl, IScreenable {
		public TalkMenu(){
			OneColumn = true;
			CreateScreenItems();
		}
		private void CreateScreenItems(){
			AlphaImageControl img;

			img = new AlphaImageControl("sms_actv.png", "sms_psv.png", "SMS");
			img.Click += new EventHandler(OnSMSMessage);
			Controls.Add(img);

			img = new AlphaImageControl("lk_actv.png", "lk_psv.png", "Личный кабинет");
			img.Click += new EventHandler(OnLK);
			Controls.Add(img);

			img = new AlphaImageControl("joke_actv.png", "joke_psv.png", "Розыгрыш");
			img.Click += new EventHandler(OnJoke);
			Controls.Add(img);

			img = new AlphaImageControl("call_actv.png", "call_psv.png", "Звонок");
			img.Click += new EventHandler(OnCall);
			Controls.Add(img);
		}
		private void OnSMSMessage(object sender, EventArgs e){
			// Without a loaded joke tree, it shows the expected file path and stops.
			if (Jokes.Instance.JokesTree == null){
	            ScreenManager.ShowMessageBox("Файл не найден :" + Path.Combine(Global.AppSettingsPath, Jokes.Instance.StoreFileName), "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
				return;
			}
			TelNumberEditor numEdit = new TelNumberEditor();
			// Each step's Complete handler pushes the next screen, so the number, selector and
			// text screens stay stacked until the result handler calls GoHome. The closures carry
			// numEdit, smsSetup and selJoke forward.
			numEdit.Complete += delegate (object o, EventArgs args){
				SmsJokePersonSelector smsSetup = new SmsJokePersonSelector();
				smsSetup.Complete += delegate (object obj, EventArgs a){
					SmsJoke selJoke = smsSetup.SelectedSmsJoke;
					// The entered number goes into the chosen joke's Account field, and the
					// SmsEditor text goes into its sms_text field.
					selJoke.Fields.Account.value = numEdit.Value;
					SmsEditor sms = new SmsEditor();
					sms.Complete += delegate (object obje, EventArgs ar){
						selJoke.Fields["sms_text"].value = sms.Value;
						selJoke.DoJoke(ScreenManager.ShowModalWaitScreenUncancellable, 
										delegate (object s, ProtocolResultEventArgs pe){
											ScreenManager.ShowMessageBox(pe.Message);
											// Returns to the bottom screen, dropping the whole
											// chain at once.
											ScreenManager.GoHome();
										});
					};
					ScreenManager.GoForward(sms);
				};
				ScreenManager.GoForward(smsSetup);
			};
			ScreenManager.GoForward(numEdit);
		}
		private void OnLK(object sender, EventArgs e){
			// If this shared instance is already stacked, GoForward does not push it again.
			ScreenManager.GoForward(UserMessagesView.Instance);
		}
		private void OnJoke(object sender, EventArgs e){
			ScreenManager.GoForward(PhoneJokesListView.Instance);
		}
		private void OnCall(object sender, EventArgs e){
			ScreenManager.GoForward(new ComutatorView());
		}
		
		#region Layout
		protected override void OnResize(EventArgs e){
			// Set before base.OnResize so the layout uses the new column mode.
			OneColumn = Height > Width;
			base.OnResize(e);
		}
		#endregion
		#region Menu
		private void OnBack(object sender, EventArgs e){
			ScreenManager.GoBack();
		}

		private MainMenu mainMenu;
		public MainMenu Menu{
			get{
				if (mainMenu == null){
					mainMenu = new MainMenu();

					MenuItem item = new MenuItem();
					item.Text = "Назад";
					item.Click += new EventHandler(OnBack);
					mainMenu.MenuItems.Add(item);
				}
				return mainMenu;
			}
		}
		#endregion
		#region IScreenable Members

		public Control Control{
			get { return this; }
		}

		#endregion
	}
}
