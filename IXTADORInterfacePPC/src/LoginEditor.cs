/*
 * Collects the user's phone number as the login, stores it, asks the server whether that user
 * exists, and then moves on to registration or PIN entry. Init builds a scrolling panel that holds
 * a title label and a masked phone field filled from Global.User.Login. The forward button is
 * built on first use and calls OnOK, which validates the field, saves the login and runs
 * CheckToExist. The next screen depends on Global.User.State after the check: RegisterPinDialog
 * for NotRegister, or PinEditor in Registred mode for Registred. Back closes the main form.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using IXTADOR.Net;
using IXTADOR.Core;
using IXTADOR.Basics;

namespace IXTADOR.Interface.PPC
{
	/// <summary>
	/// Класс редактирования логина.
	/// </summary>
	public class LoginEditor : TypicalScreen, IAScreenable, ISipScreenable
	{
		public const string MSG_WELCOME = "Добро пожаловать!";

		ArrangementControl buttons;

		ScrollableControl contents = new ScrollableControl();
        Label lLogin = new Label();
		MaskedEdit mskLogin = new MaskedEdit();
        
		#region Конструкторы
		public LoginEditor() 
		{
			MenuItemBack.Text = "Выход";
			Init();
		}

		void Init()
		{
            contents.AutoScroll = true;
            lLogin.Text = "Введите Ваш номер телефона";
            lLogin.Font = VisualStyle.TitleFont;
            lLogin.TextAlign = ContentAlignment.TopCenter;
            contents.Controls.Add(lLogin);
			// The pattern has 3 + 3 + 2 + 2 = 10 digit positions, which matches the length
			// argument of 10.
			mskLogin.CreateMask("(\\d{3})\\d{3}-\\d{2}-\\d{2}", 10);
			mskLogin.Font = VisualStyle.InputTextFont;
			mskLogin.Value = Global.User.Login;
			// Focusing the field turns the soft input panel on, so the Focus call in OnShow also
			// brings up the keyboard.
			mskLogin.GotFocus += (o, e) => ScreenManager.InputPanel.Enabled = true;
            contents.Controls.Add(mskLogin);
		}
		#endregion

		#region Обработчики событий
		private void OnOK(object sender, EventArgs e)
		{
            if (!Validate())
                return;

            // The login is saved before the server check, so a changed number stays stored even
            // when the check fails.
            Global.User.Login = mskLogin.Value;
            Storage.Save(Global.User);

            bool ok = false;

            // ok is read right after CheckToExist returns, so the switch runs only if the callback
            // has already reported ProtocolState.OK by then. The callback shows the server message
            // in every case.
            Global.User.CheckToExist(
                ScreenManager.ShowModalWaitScreen,
                (o, args) => { if (args.ProtocolState == ProtocolState.OK) ok = true; ScreenManager.ShowMessageBox(args.Message); },
                true);

            // Any state other than NotRegister or Registred leaves the user on this screen.
            if (ok)
                switch (Global.User.State)
                {
                    case User.Status.NotRegister:
                        ScreenManager.GoForward(new RegisterPinDialog());
                        break;
                    case User.Status.Registred:
                        ScreenManager.GoForward(new PinEditor(PinEditor.Mode.Registred));
                        break;
                }
		}

        private bool Validate()
        {
            if (!mskLogin.IsValid)
            {
                ScreenManager.ShowMessageBox("Номер телефона введён неверно.", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                mskLogin.Focus();
                return false;
            }
            return true;
        }

		#endregion

		#region Переопределяемые свойства/методы

		public override string HeaderText
		{
			get { return MSG_WELCOME; }
            set { }
		}

		protected override ArrangementControl Buttons
		{
            get
            {
                // The panel is built once and cached, so OnOK is attached a single time however
                // often Buttons is read.
                if (buttons == null)
                {
                    buttons = new ArrangementControl();
                    AlphaImageControl b = new AlphaImageControl("go_actv.png", "go_psv.png", "Вперед");
                    b.Click += new EventHandler(OnOK);
                    buttons.Controls.Add(b);
                }
                return buttons;
            }
		}

		protected override Control Contents
		{
			get { return contents; }
		}

		protected override void OnBack(object sender, EventArgs e)
		{
			ScreenManager.MainForm.Close();
		}

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Int32 w;
            using (Graphics g = CreateGraphics())
                w = (Int32)g.MeasureString("0", Font).Width * 15 + 10;
            // The field is centred on the form and keeps its top and height. With a 240 px client
            // width and w = 130, the left edge is 120 - 65 = 55.
            mskLogin.Bounds = new Rectangle(ClientRectangle.Width / 2 - w / 2, mskLogin.Top, w, mskLogin.Height);
        }
		#endregion

        #region IAScreenable Members

        public void OnShow()
        {
            mskLogin.Focus();
        }

        public bool HandleSip { get { return true; } }

        #endregion

        public override ContentsResizeMode ResizeMode
        {
            get { return ContentsResizeMode.ResizeLabelsOnly; }
            set { }
        }
    }
}
