/*
 * Lets the user enter a phone number, read the per-minute tariffs and order a callback through
 * ComutatorService. The main screen and its two nested screens each hand their parts to
 * TypicalScreen by overriding Contents, Buttons, HeaderText and ResizeMode, and buttons are built
 * lazily on first read. Pressing the call button runs OnCall, which checks the digit count and
 * starts CreateCall with the modal wait screen as the progress callback. Its result callback then
 * either moves forward to the success screen or shows the error in a message box. The link label
 * opens the help screen, and the success screen's OK button calls ScreenManager.GoHome.
 */
using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;

using IXTADOR.Basics;
using IXTADOR.Basics.Talk;
using IXTADOR.Core;
using IXTADOR.Net;

namespace IXTADOR.Interface.PPC
{
	public class ComutatorView : TypicalScreen, IAScreenable, ISipScreenable, IScreenable
	{

		/// <summary>
		/// Confirmation screen shown after the service reports a successful call order; its only
		/// button returns to the home screen.
		/// </summary>
		private class ComutatorSuccessView : TypicalScreen, IAScreenable, ISipScreenable, IScreenable
		{
			/// <summary>
			/// Cached menu for the Menu property; it stays null until that property is first read.
			/// </summary>
			private MainMenu emptyMenu;
			/// <summary>
			/// Built on the first read of Buttons and reused afterwards.
			/// </summary>
			private ArrangementControl buttons;
			/// <summary>
			/// Created with the screen and filled by the constructor, so Contents never returns
			/// null.
			/// </summary>
			private ScrollableControl contents = new ScrollableControl();

			/// <summary>
			/// No bounds are set on the labels here; ResizeMode reports ResizeAll for this view.
			/// </summary>
			public ComutatorSuccessView() : base()
			{
				Label l=new Label();
				l.Text="Звонок успешно заказан";
				l.TextAlign = ContentAlignment.TopCenter;
				l.Font = VisualStyle.HeaderFont;
				l.ForeColor = VisualStyle.HeaderForeColor;
				contents.Controls.Add(l);

				l=new Label();
				l.Text="Дождитесь звонка от коммутатора";
				l.TextAlign = ContentAlignment.TopCenter;
				l.Font = VisualStyle.PlainTextFont;
				l.ForeColor = VisualStyle.PlainTextForeColor;
				contents.Controls.Add(l);

				l=new Label();
				l.Text="Приятного общения!";
				l.TextAlign = ContentAlignment.TopCenter;
				l.Font = VisualStyle.HeaderFont;
				l.ForeColor = VisualStyle.InfoSpecialColor;
				contents.Controls.Add(l);

			}

			/// <summary>
			/// This screen has no text input and returns false, while the main view returns true.
			/// </summary>
			public bool HandleSip
			{
				get
				{
					return false;
				}
			}

			/// <summary>
			/// Empty: the confirmation screen has no field to focus when it appears.
			/// </summary>
			public void OnShow()
			{
			}

			/// <summary>
			/// A single empty menu is created lazily and kept, so this screen shows no menu
			/// commands.
			/// </summary>
			public override MainMenu Menu
			{
				get
				{
					if(emptyMenu == null) emptyMenu = new MainMenu();
					return emptyMenu;
				}
			}
			/// <summary>
			/// No header: the getter returns null and the setter discards the value.
			/// </summary>
			public override string HeaderText
			{
				get { return null; }
				set { return; }
			}

			protected override ArrangementControl Buttons
			{
				get
				{
					if(buttons == null)
					{
						buttons = new ArrangementControl();
						// The only button on this screen; its click handler calls
						// ScreenManager.GoHome.
						AlphaImageControl ok = new AlphaImageControl("ok_actv.png","ok_psv.png","OK");
						ok.Click += new EventHandler(delegate(object sender, EventArgs e)
							{
								ScreenManager.GoHome();
							});
						buttons.Controls.Add(ok);
					}
					return buttons;
				}
			}

			/// <summary>
			/// The setter ignores assignments, so the mode read back is always ResizeAll.
			/// </summary>
			public override ContentsResizeMode ResizeMode
			{
				get
				{
					return ContentsResizeMode.ResizeAll;
				}
				set
				{
				}
			}

			protected override Control Contents
			{
				get
				{
					return contents;
				}
			}
		}

		/// <summary>
		/// Help screen opened from the link on the main screen, with a fixed header, no buttons and
		/// a scrolling list of labels.
		/// </summary>
		private class HowToCallView : TypicalScreen
		{
			private ScrollableControl contents = new ScrollableControl();
			public HowToCallView()
			{
				// Lets the labels be scrolled when together they are taller than the visible area.
				this.contents.AutoScroll = true;
				Label l ;
				StringBuilder sb ; 
				sb = new StringBuilder();
				sb.Append("  Введите номер абонента, которому хотите позвонить (формат указан ниже) и ждите, ");
				sb.Append("пока робот СOMUTATOR позвонит Вам (номер скрывается) ");
				sb.Append("и соединит с указанным абонентом.");
				l = new Label();
				l.Text = sb.ToString();
				l.Font = VisualStyle.SettingsFont;
				// Tag is set to true only on the first two paragraphs; TypicalScreen may use it
				// when laying out or resizing labels.
				l.Tag = true;
				contents.Controls.Add(l);
				// A fresh StringBuilder for each paragraph keeps every label's text separate.
				sb = new StringBuilder();
				sb.Append("  Звонок для Вас и вызываемого абонента всегда ");
				sb.Append("входящий, поэтому баланс Вашего сотового оператора не расходуется. После заказа ");
				sb.Append("звонка, весь баланс Вашего Личного кабинета QIWI резервируется до окончания разговора.\n");
				l = new Label();
				l.Text = sb.ToString();
				l.Font = VisualStyle.SettingsFont;
				l.Tag = true;
				contents.Controls.Add(l);

				sb = new StringBuilder();
				sb.Append("  В течение минуты после окончания разговора с баланса списывается потраченная на разговор ");
				sb.Append("сумма, и остаток возвращается на счёт.\n");
				l = new Label();
				l.Text = sb.ToString();
				l.Font = VisualStyle.SettingsFont;
				contents.Controls.Add(l);

				sb = new StringBuilder();
				sb.Append("  Потраченную сумму и длительность звонка ");
				sb.Append("Вы можете всегда посмотреть в отчёте о платежах.\n");
				l = new Label();
				l.Text = sb.ToString();
				l.Font = VisualStyle.SettingsFont;
				contents.Controls.Add(l);

				l = new Label();
				l.Text = "Номер телефона необходимо вводить без пробелов и знаков препинания:";
				l.Font = VisualStyle.PlainTextFont;
				l.TextAlign = ContentAlignment.TopLeft;
				l.Font = VisualStyle.InfoFont;
				contents.Controls.Add(l);

				l = new Label();
				l.Text = "код страны, код города (или код сети), номер абонента";
				l.Font = VisualStyle.InfoFont;
				l.ForeColor = VisualStyle.InfoSpecialColor;
				l.TextAlign = ContentAlignment.TopCenter;
				contents.Controls.Add(l);

				l = new Label();
				l.Text = "Например, для звонка на сотовый телефон в сети Билайн необходимо набрать:";
				l.Font = VisualStyle.PlainTextFont;
				l.TextAlign = ContentAlignment.TopLeft;
				l.Font = VisualStyle.InfoFont;
				contents.Controls.Add(l);

				// The example numbers are centred in InfoSpecialColor, each under its left-aligned
				// caption.
				l = new Label();
				l.Text = " 7 (код России) 903 (код сети) 1234567 (номер абонента)";
				l.Font = VisualStyle.InfoFont;
				l.ForeColor = VisualStyle.InfoSpecialColor;
				l.TextAlign = ContentAlignment.TopCenter;
				contents.Controls.Add(l);

				l = new Label();
				l.Text = "Для звонка в Санкт-Петербург необходимо набрать:";
				l.Font = VisualStyle.PlainTextFont;
				l.TextAlign = ContentAlignment.TopLeft;
				l.Font = VisualStyle.InfoFont;
				contents.Controls.Add(l);

				l = new Label();
				l.Text = " 7 (код России) 812 (код сети) 1234567 (номер абонента)";
				l.Font = VisualStyle.InfoFont;
				l.ForeColor = VisualStyle.InfoSpecialColor;
				l.TextAlign = ContentAlignment.TopCenter;
				contents.Controls.Add(l);

				l = new Label();
				l.Text = "Для звонка в Киев необходимо набрать:";
				l.Font = VisualStyle.PlainTextFont;
				l.TextAlign = ContentAlignment.TopLeft;
				l.Font = VisualStyle.InfoFont;
				contents.Controls.Add(l);

				l = new Label();
				l.Text = " 38 (код Украины) 044 (код сети) 1234567 (номер абонента)";
				l.Font = VisualStyle.InfoFont;
				l.ForeColor = VisualStyle.InfoSpecialColor;
				l.TextAlign = ContentAlignment.TopCenter;
				contents.Controls.Add(l);

			}

			public override string HeaderText
			{
				get
				{
					// Fixed header text; the setter below discards any assigned value.
					return "Как позвонить?";
				}
				set
				{
				}
			}

			protected override ArrangementControl Buttons
			{
				get
				{
					// Null: the help screen has no command buttons.
					return null;
				}
			}

			protected override Control Contents
			{
				get
				{
					return contents;
				}
			}

			public override ContentsResizeMode ResizeMode
			{
				get
				{
					// Reports ResizeAll regardless of any assignment to the setter.
					return ContentsResizeMode.ResizeAll;
				}
				set
				{
				}
			}

		}

		/// <summary>
		/// Lazily built call-button panel; see Buttons.
		/// </summary>
		private ArrangementControl buttons;
		private ScrollableControl contents = new ScrollableControl();
		private Label lTitle;
		/// <summary>
		/// Phone number input; its Value is what OnCall checks for length and passes to CreateCall.
		/// </summary>
		private MaskedEdit mskPhoneNumber;
		private MenuItem miTest;

		/// <summary>
		/// Builds the scrolling content in display order: title, number field, help link, tariff
		/// labels and then the two provider lines.
		/// </summary>
		public ComutatorView() : base()
		{
			this.contents.AutoScroll = true;
			lTitle = new Label();
			lTitle.Text = "Введите номер телефона:";
			lTitle.Font = VisualStyle.TitleFont;
			lTitle.TextAlign = ContentAlignment.TopCenter;
			contents.Controls.Add(lTitle);
			mskPhoneNumber = new MaskedEdit();
			mskPhoneNumber.Font = VisualStyle.InputTextFont;
			// The soft input panel is enabled whenever the number field gets focus, because
			// HandleSip reports that this screen uses it.
			mskPhoneNumber.GotFocus += new EventHandler(delegate(object o, EventArgs e)
				{
					ScreenManager.InputPanel.Enabled = true;
				});
			contents.Controls.Add(mskPhoneNumber);
			// Each click on the link creates a new HowToCallView and passes it to GoForward.
			LinkLabel llHowToCall = new LinkLabel();
			llHowToCall.Text = "Как позвонить?";
			contents.Controls.Add(llHowToCall);
			llHowToCall.Click += new EventHandler(delegate(object sender, EventArgs e)
				{
					ScreenManager.GoForward(new HowToCallView());
				});
			Label msg;
			msg = new Label();
			msg.Text = "Стоимость звонка в минуту с НДС (посекундная тарификация):";
			msg.Font = VisualStyle.SettingsFont;
			contents.Controls.Add(msg);
			msg = new Label();
			msg.Text = "в Россию, США, Канаду и Китай 5 руб.";
			msg.Font = VisualStyle.SettingsFont;
			contents.Controls.Add(msg);
			msg = new Label();
			msg.Text = "в страны бывшего СССР 8 руб.";
			msg.Font = VisualStyle.SettingsFont;
			contents.Controls.Add(msg);
			msg = new Label();
			msg.Text = "в другие страны 11 руб.";
			msg.Font = VisualStyle.SettingsFont;
			contents.Controls.Add(msg);

			Label lServiceProvider= new Label();
			lServiceProvider.Text = "Услуги связи предоставлены оператором COMUTATOR";
			// This label uses an explicit bold 8-point Tahoma font instead of one of the
			// VisualStyle fonts.
			lServiceProvider.Font = new Font("Tahoma",8F,FontStyle.Bold);
			lServiceProvider.TextAlign = ContentAlignment.TopCenter;
			contents.Controls.Add(lServiceProvider);


			lServiceProvider= new Label();
			lServiceProvider.Text = "лицензия N43000";
			lServiceProvider.Font = VisualStyle.SettingsFont;
			lServiceProvider.TextAlign = ContentAlignment.TopCenter;
			contents.Controls.Add(lServiceProvider);

		}

		public override string HeaderText
		{
			get
			{
				// An empty string rather than the null returned by the success view; the setter
				// discards values.
				return String.Empty;
			}
			set
			{
			}
		}

		protected override ArrangementControl Buttons
		{
			get
			{
				// Creating the button only once means OnCall is attached a single time, however
				// often Buttons is read; building it on every read would add a new button and
				// handler each time.
				if(buttons == null)
				{
					buttons = new ArrangementControl();			
					AlphaImageControl ok = new AlphaImageControl("mcall_actv.png","mcall_psv.png","Позвонить!");
					ok.Click += new EventHandler(OnCall);
					buttons.Controls.Add(ok);
				}
				return buttons;
			}
		}

		protected override Control Contents
		{
			get 
			{
				return contents;
			}
		}

        /// <summary>
        /// Only labels are resized here, so the masked edit and the link keep their own sizes.
        /// </summary>
        public override ContentsResizeMode ResizeMode
        {
            get
            {
                return ContentsResizeMode.ResizeLabelsOnly;
            }
            set
            {
            }
        }

		private void OnCall(object sender, EventArgs e)
		{
			// Numbers shorter than 11 digits are rejected before any network request; the examples
			// on the help screen, such as 7 903 1234567, are exactly 11 digits.
			if(mskPhoneNumber.Value.Length < 11) 
			{
				ScreenManager.ShowMessageBox("Номер телефона должен содержать минимум 11 цифр","Ошибка",MessageBoxButtons.OK,MessageBoxIcon.Exclamation,MessageBoxDefaultButton.Button1);
				return;
			}
			// A new service object for each call; the callback reads State, ResultCode and
			// ResultValue from this same instance c.
			ComutatorService c = new ComutatorService();
			// The wait screen is passed as the progress callback; the result handler checks the
			// protocol first and then the payment state.
			c.CreateCall(mskPhoneNumber.Value,new ProgressDelegate(ScreenManager.ShowModalWaitScreen),delegate(object o, ProtocolResultEventArgs pe)
				{
					// pe describes the exchange with the service and c describes the call itself;
					// for example, ProtocolState OK with c.State other than Payed still ends in
					// the error message built from c.ResultValue.
					if(pe.ResultCode == 0 && pe.ProtocolState == ProtocolState.OK)
					{
						// The call counts as ordered only when the payment state is Зачислен and
						// the service result code is 0; otherwise the service's ResultValue text
						// is added to the error message.
						if(c.State == PaymentState.Payed && c.ResultCode == 0)
						{
							ScreenManager.GoForward(new ComutatorSuccessView());
						}
						else
						{
							ScreenManager.ShowMessageBox("Звонок не состоялся. "+c.ResultValue,
								"Ошибка",MessageBoxButtons.OK,MessageBoxIcon.Exclamation,MessageBoxDefaultButton.Button1);
						}

					}
					else
					{
						// A transport or protocol failure shows only the protocol message.
						ScreenManager.ShowMessageBox(pe.Message);
					}
				});		

		}

		#region IScreenable Members

		public bool HandleSip
		{
			get
			{
				// True for the main screen only; the nested success screen returns false.
				return true;
			}
		}

		public void OnShow()
		{
			// Puts the cursor in the number field as the screen appears; focusing it raises
			// GotFocus, whose handler enables the input panel.
			mskPhoneNumber.Focus();
		}

		#endregion
	}
}
