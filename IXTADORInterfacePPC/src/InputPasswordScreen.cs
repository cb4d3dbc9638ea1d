/*
 * Collects the SMS password after registration and marks the user as registered. The constructor
 * fills one scrollable contents panel: an explanatory label when the user is in the
 * WaitPasswordSMS state, then a title and a masked password box. The lazily built Buttons strip
 * holds a single forward button wired to OnOK. OnOK stores the entered value, persists the user
 * and opens the main screen. OnShow puts the focus in the password box.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using IXTADOR.Core;
using IXTADOR.Basics;

namespace IXTADOR.Interface.PPC {
	/// <summary>
	/// Shows after Register.
	/// </summary>
	public class InputPasswordScreen : TypicalScreen, IAScreenable {
		/// <summary>
		/// These three fragments are joined in order into the description label; the first two end
		/// in a newline so each one starts its own line.
		/// </summary>
		public const string STR_1="  Вам выслано SMS сообщение с паролем.\n";
		public const string STR_2="  Пароль позволит Вам оплачивать услуги без платных подтверждающих звонков.\n";
		public const string STR_3="  Никому не сообщайте этот пароль! Он используется только в этом приложении или на сайтах www.wallet-site.example или www.pay-portal.example";
		
		private ArrangementControl buttons;
		private ScrollableControl contents = new ScrollableControl();
		private MaskedEdit mskPassword = new MaskedEdit();

		public InputPasswordScreen () {
			contents.AutoScroll=true;
			// The description appears only in the WaitPasswordSMS state, which LoginScreen sets just
			// before opening this screen on result code 0.
			if(Global.User.State==User.Status.WaitPasswordSMS) {
				SmartLabel description=new SmartLabel();
				description.Text=STR_1+STR_2+STR_3;		
				// Giving the label the panel's back colour makes it blend into the scroll area.
				description.BackColor=contents.BackColor;
				contents.Controls.Add(description);
			}
			
			Label lInputPassword=new Label();
			lInputPassword.Text="Введите пароль, полученный по SMS:";
			lInputPassword.Font=VisualStyle.TitleFont;
			contents.Controls.Add(lInputPassword);

			mskPassword.Font=VisualStyle.InputTextFont;       
			// Only Roman letters and digits are accepted, and asterisks hide what is typed.
			mskPassword.StdInputMask = MaskedEdit.InputMaskType.RomanOrNumbersOnly;
			mskPassword.PasswordChar = '*';
			// Enabling the soft input panel on focus brings up the on-screen keyboard whenever the
			// box is entered.
			mskPassword.GotFocus+= delegate (object sender, EventArgs e) {
				IXTADOR.Interface.PPC.ScreenManager.InputPanel.Enabled=true;
			};
			contents.Controls.Add(mskPassword);

		}
		
		#region Overridden Methods

		public override string HeaderText {
			get {
				// Returns null, and the empty setter discards any assigned value.
				return null;
			}
			set { }
		}

		protected override ArrangementControl Buttons {
			get {
				// The strip is built on first access and cached, so later reads return the same
				// strip and OnOK is subscribed only once.
				if(this.buttons == null) {
					this.buttons=new ArrangementControl();
					AlphaImageControl buttonOk=new AlphaImageControl("go_actv.png","go_psv.png","Вперед");
					buttonOk.Click+=new EventHandler(this.OnOK);
					buttons.Controls.Add(buttonOk);
				}
				return buttons;
			}
		}

		private void OnOK(object sender, EventArgs e) {
			// An empty or all-space entry leaves the screen unchanged with no message; only this
			// check uses the trimmed Text, while the stored password is the mask's Value.
			if(mskPassword.Text.Trim().Length==0) return;
			
			Global.User.Password=mskPassword.Value;
			// The state is saved as Registred without any server check. The screen stack is then
			// cleared before the main screen opens.
			Global.User.State=User.Status.Registred;
			Storage.Save(Global.User); // save current state

			ScreenManager.Clear();
			ScreenManager.GoForward(MainScreen.Instance);
		}

		protected override Control Contents {
			get { return contents;}
		}

		public override TypicalScreen.ContentsResizeMode ResizeMode {
			get {
				return TypicalScreen.ContentsResizeMode.ResizeLabelsOnly;
			}
			set { }
		}

		#endregion

		#region IAScreenable Members

		public void OnShow() {
			mskPassword.Focus();
		}

		public bool HandleSip {
			get {
				return true;
            }
        }
        #endregion
    }
}
