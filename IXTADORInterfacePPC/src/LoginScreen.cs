/*
 * Asks for a phone number and, depending on the user's saved state, either starts registration or
 * logs in with a password. Init builds the login box and, when the saved state is
 * WaitInputPassword, adds the password field at once; otherwise the registration callback adds it
 * later. OnOK validates, stores the values and branches on whether the password field exists.
 * Without it, Register is called and the result code chooses the next state and screen. With it,
 * the user is marked registered and the main screen replaces all others. Back closes the main
 * form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using IXTADOR.Core;
using IXTADOR.Interface.PPC;
using IXTADOR.Net;

namespace IXTADOR.Interface.PPC
{
	/// <summary>
	/// Using by 'Register' and 'We already have access' actions.
	/// 'mskPassword' field arrises dynamically when: Registration confirmed.
	/// </summary>
	public class  LoginScreen : TypicalScreen, IAScreenable {
		public const string MSG_WELCOME="Добро пожаловать!";

		private ScrollableControl contents = new ScrollableControl();
		private ArrangementControl buttons;

		private Label lLogin = new Label();
		private MaskedEdit mskLogin = new MaskedEdit();

		/// <summary>
		/// These stay null until PutPasswordField runs; OnOK, Validate and OnShow use that null to
		/// tell the registration step from the password step.
		/// </summary>
		private Label lPassword;
		private MaskedEdit mskPassword;

		public LoginScreen ()
		{
			// The back item is relabelled as exit because OnBack closes the whole main form.
			MenuItemBack.Text="Выход";
			this.Init();
		}
	
		private void Init () {
			contents.AutoScroll=true;
			
			// telephone number
			lLogin.Text="Введите Ваш номер телефона:";
			lLogin.Font=VisualStyle.TitleFont;
			contents.Controls.Add(lLogin);

			// The pattern has ten digit places, matching the 10 passed with it, and the mask shows
			// them as (ddd)ddd-dd-dd.
			mskLogin.CreateMask(@"(\d{3})\d{3}-\d{2}-\d{2}",10); 
			mskLogin.Font=VisualStyle.InputTextFont;
			// Prefills the number from the saved user, so a number entered earlier reappears.
			mskLogin.Value=Global.User.Login;
			mskLogin.GotFocus+= delegate (object o, EventArgs e) {
				IXTADOR.Interface.PPC.ScreenManager.InputPanel.Enabled=true;
			};
			contents.Controls.Add(mskLogin);

			// password
			if(Core.Global.User.State==IXTADOR.Basics.User.Status.WaitInputPassword) {
				this.PutPasswordField();
			}
		}
		
		private void OnOK(object sender, EventArgs e) {
			if(!this.Validate()) return;
			
			Global.User.Login=mskLogin.Value;
			if(mskPassword!=null) Global.User.Password=mskPassword.Value;

			// The user is saved before the network call, so the entered login is kept even if
			// registration fails.
			Storage.Save(Global.User);

			if(mskPassword==null) { // registering
				// Register shows the modal wait screen and later calls this handler; result codes
				// are acted on only when the protocol state is OK, and otherwise the handler does
				// nothing.
				Global.User.Register(ScreenManager.ShowModalWaitScreen, 
					new ProtocolHandler(delegate(object o, ProtocolResultEventArgs args) {

					// Post operation processing
					if(args.ProtocolState==ProtocolState.OK) {
						switch(args.ResultCode) {
							// WaitPasswordSMS makes InputPasswordScreen show its SMS description.
							case 0:// user has got password by SMS and has allready registered.
								Global.User.State=IXTADOR.Basics.User.Status.WaitPasswordSMS;
								Storage.Save(Global.User); // save current state
								ScreenManager.GoForward(new InputPasswordScreen());
								break;

							// 299 and 317 both persist WaitInputPassword and add the password
							// field; 317 also shows a message first.
							case 299:
								Global.User.State=IXTADOR.Basics.User.Status.WaitInputPassword;
								Storage.Save(Global.User);
								this.PutPasswordField(); 
								break;

							case 317:
								Global.User.State=IXTADOR.Basics.User.Status.WaitInputPassword;
								Storage.Save(Global.User);
								ScreenManager.ShowMessageBox("SMS сообщение с платежным паролем уже было отослано ранее");
								this.PutPasswordField(); 
								break;

							// Code 300 changes no state and adds no field, so pressing OK again
							// sends the registration request again.
							case 300:
								ScreenManager.ShowMessageBox("Повторите запрос позже"); // такого номера не существует - повтори попытку позже
								break;
								
							// Any other code shows the server's message text and leaves the state
							// as it is.
							default:
								ScreenManager.ShowMessageBox(args.Message);
								break;
						}//switch
					}//if
				})
				);				
			}
			else { // user has Password - run programm
				// No server call is made on this branch; the password stored above is kept and the
				// state moves straight to Registred.
				Global.User.State=IXTADOR.Basics.User.Status.Registred;
				Storage.Save(Global.User);

				ScreenManager.Clear();
				ScreenManager.GoForward(IXTADOR.Interface.PPC.MainScreen.Instance);
			}
		}
		
		private void PutPasswordField () { //password
			// The lPassword check means a repeated call, for example a second 299 result, adds no
			// duplicate controls and only moves the focus to the password box again.
			if(lPassword==null) {
				lPassword=new Label();
				lPassword.Text = "Пароль:";
				lPassword.Font = VisualStyle.TitleFont;
				contents.Controls.Add(lPassword);
				
				mskPassword = new MaskedEdit();
				mskPassword.Font = VisualStyle.InputTextFont;       
				// Unlike the SMS password screen, no input mask restricts the characters here.
				mskPassword.StdInputMask = MaskedEdit.InputMaskType.None;
				mskPassword.PasswordChar = '*';
				contents.Controls.Add(mskPassword);

				mskPassword.GotFocus+= delegate (object oo, EventArgs ee) {
					IXTADOR.Interface.PPC.ScreenManager.InputPanel.Enabled=true;
				};

                LinkLabel lnkForgotPassword = new LinkLabel();
                lnkForgotPassword.Text = "Забыли пароль?";
                // The link opens PasswordReminder on top of this screen.
                lnkForgotPassword.Click += new EventHandler(delegate(object sender, EventArgs e) {
                    ScreenManager.GoForward(new PasswordReminder());
                });
                contents.Controls.Add(lnkForgotPassword);
			}
			mskPassword.Focus();
		}

		private bool Validate() {
			// A bad number shows a message and refocuses the number box, while an empty password
			// below only refocuses, with no message.
			if(!mskLogin.IsValid) {
				ScreenManager.ShowMessageBox("Номер телефона введён неверно.", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
				mskLogin.Focus();
				return false;
			}
			// Whitespace is trimmed only for this check; OnOK stores the untrimmed Value.
			if(mskPassword!=null && mskPassword.Value.Trim().Length==0) {
				mskPassword.Focus();
				return false;				
			}
			return true;
		}

		#region Overridden Methods

		public override string HeaderText {
			get {
				return LoginScreen.MSG_WELCOME;
			}
			set { }
		}

		protected override  ArrangementControl Buttons 
		{
			get 
			{
				if(this.buttons == null)
				{
					this.buttons=new ArrangementControl();
					AlphaImageControl buttonOk=new AlphaImageControl("ok_actv.png","ok_psv.png","OK");
					buttonOk.Click+=new EventHandler(this.OnOK);
					buttons.Controls.Add(buttonOk);
				}
				return buttons;
			}
		}

		protected override Control Contents 
		{
			get { return contents;}
		}

		protected override void OnBack(object sender, EventArgs e) {
			// Back closes the main form rather than returning to a previous screen.
			ScreenManager.MainForm.Close();
		}

		public override TypicalScreen.ContentsResizeMode ResizeMode {
			get {
				return TypicalScreen.ContentsResizeMode.ResizeLabelsOnly;
			}
			set { }
		}

		#endregion

		#region IAScreenable Members

		public void OnShow()
		{
			// The password box gets the focus when it exists, so after a 299 or 317 result the
			// user can type the password at once.
			if(mskPassword!=null) {
				mskPassword.Focus();
			}
			else mskLogin.Focus();
		}

		public bool HandleSip {
			get {
				return true;
			}
		}
		#endregion
	}
}
