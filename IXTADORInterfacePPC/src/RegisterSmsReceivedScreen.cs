/*
 * Confirms that registration has finished. It shows the user's stored password in a larger bold
 * font, with a warning not to share it. Its single forward button clears the screen stack and
 * opens the main screen. Unlike the other entry screens, it neither changes the user state nor
 * saves anything.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using IXTADOR.Core;

namespace IXTADOR.Interface.PPC {
    public class RegisterSmsReceivedScreen : TypicalScreen {
        private ArrangementControl buttons;
        private ScrollableControl contents = new ScrollableControl();

        public RegisterSmsReceivedScreen () {
            Label lPassword = new Label();
            lPassword.Text = "Ваш пароль:";
            contents.Controls.Add(lPassword);
            
            Label lPasswordValue = new Label();
            // The password is read once here, so a later change to it does not show until a new
            // screen is built.
            lPasswordValue.Text = Global.User.Password;
            Font defaultFont = VisualStyle.PlainTextFont;
            
            // The password uses a bold font one point larger than the plain text font, so it
            // stands out from the label above.
            lPasswordValue.Font = new Font(defaultFont.Name, defaultFont.Size+1, FontStyle.Bold);
            
            contents.Controls.Add(lPasswordValue);

            SmartLabel l2 = new SmartLabel();
            // The leading newline puts a blank line between the warning and the password.
            l2.Text = "\n  Никому не сообщайте этот пароль! Он используется только в этом приложении или на сайтах www.wallet-site.example или www.pay-portal.example";
            l2.BackColor = contents.BackColor;
            contents.Controls.Add(l2);
        }
        
        #region Overridden Methods
        public override string HeaderText  {
            get { return "Регистрация завершена!";}
            set {}
        }

        protected override ArrangementControl Buttons 	{
                get {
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
                    // Clearing before going forward leaves the main screen as the only screen, as
                    // the other entry screens also do.
                    ScreenManager.Clear();
                    ScreenManager.GoForward(MainScreen.Instance);
		}

		protected override Control Contents {
                    get { return this.contents;}
		}

		public override TypicalScreen.ContentsResizeMode ResizeMode {
                    get { return TypicalScreen.ContentsResizeMode.ResizeLabelsOnly;}
                    set {}
		}
		#endregion
	}
}
