/*
 * Screen for entering a new password twice, built on TypicalScreen. The constructor places title
 * labels, two masked password fields, a strength bar, a store-password checkbox and a notice into
 * a scrolling panel, which the base screen reads through Contents. The OK button comes through
 * Buttons. On show, the soft keyboard is enabled and the first field is focused. Pressing OK runs
 * Validate, which rejects mismatched or empty input with a message box.
 */
using System;
using System.Windows.Forms;
using IXTADOR.Core;
using IXTADOR.Basics;


namespace IXTADOR.Interface.PPC
{
    // Компонент для создания нового пароля

    public class PasswordCreator : TypicalScreen, IAScreenable
    {
        /// <summary>
        /// Сигнализирует об окончании работы компонента
        /// </summary>
        public event EventHandler Complete;

        #region Sip и скроллинг

        /// <summary>
        /// Called when the screen is shown; the soft input panel is turned on before focusing so
        /// typing can start in the first field at once.
        /// </summary>
        public void OnShow()
        {
            ScreenManager.InputPanel.Enabled = true;
            this.tbPass.Focus();
        }

        /// <summary>
        /// Fixed at true, so the screen is reported as one that shows the soft keyboard.
        /// </summary>
        public bool HandleSip
        {
            get { return true; }
        }

        #endregion
        #region Обработчик нажатий

        /// <summary>
        /// Обработчик события нажатия кнопки OK.
        /// Проверяет введённые пароли
        /// </summary>
        /// <param name="sender">Объект, сгеренировавший событие</param>
        /// <param name="e">Параметры события</param>
        private void b_Activate(object sender, EventArgs e)
        {
            // Validate checks that the password is not empty and that both fields match.
            if (false == this.Validate())
                return;

            String confPass = this.tbRePass.Value;

        }

        /// <summary>
        /// Проверяет пароли в полях ввода
        /// </summary>
        /// <returns></returns>
        private bool Validate()
        {
            //Проверка паролей
            if (this.tbPass.Text != this.tbRePass.Text)
            {
                // A mismatch is checked first, and both fields are cleared so the pair must be
                // typed again. For example, "abc1" and "abc2" are both wiped and focus returns to
                // the first field.
                ScreenManager.ShowMessageBox(
                    "Введённые пароли не совпадают",
                    "Внимание",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation,
                    MessageBoxDefaultButton.Button1
                    );
                this.tbPass.Text = "";
                this.tbRePass.Text = "";
                this.tbPass.Focus();
                return false;
            }
            // Reached only when the fields match, so an empty first field here means both are
            // empty; unlike a mismatch, nothing is cleared.
            if (this.tbPass.Text == string.Empty)
            {
                ScreenManager.ShowMessageBox("Введите пароль", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                this.tbPass.Focus();
                return false;
            }
            return true;
        }
        #endregion

        #region Свойства переопределяемые
        private MaskedEdit tbPass = new MaskedEdit();
        private MaskedEdit tbRePass = new MaskedEdit();
        private Label lTitle = new Label();
        private Label lReTitle = new Label();
        private ScrollableControl contents = new ScrollableControl();
        private Label lInfo = new Label();
        private Label lIndicator = new Label();
        private BProgressBar indicator = new BProgressBar();
        private CheckBox cbStorePassword = new System.Windows.Forms.CheckBox();

        /// <summary>
        /// Layout is suspended while the controls are added to the scrolling panel and resumed at
        /// the end. The order of the Add calls is the order of the controls in the panel.
        /// </summary>
        public PasswordCreator()
        {
            this.SuspendLayout();
            this.contents.AutoScroll = true;

            //Заголовок #1
            this.lTitle.Text = "Пароль:";
            this.lTitle.Font = VisualStyle.TitleFont;
            this.contents.Controls.Add(this.lTitle);
            //Поле ввода #1
            this.tbPass.StdInputMask = MaskedEdit.InputMaskType.RomanOrNumbersOnly;
            this.tbPass.Font = VisualStyle.InputTextFont;
            this.tbPass.ForeColor = VisualStyle.PlainTextForeColor;
            //Прячем вводимые буквы за звездочками
            this.tbPass.PasswordChar = '*';
            this.contents.Controls.Add(this.tbPass);

            //Индикатор надежности пароля.
            this.indicator.Maximum = 71;
            this.indicator.Minimum = 0;
            this.indicator.Value = 0;
            this.indicator.Height = 10;
            this.contents.Controls.Add(this.indicator);
            this.lIndicator.Font = VisualStyle.PlainTextFont;
            this.contents.Controls.Add(this.lIndicator);


            //Заголовок #2
            this.lReTitle.Text = "Подтвердите пароль:";
            this.lReTitle.Font = VisualStyle.TitleFont;
            this.contents.Controls.Add(this.lReTitle);
            //Поле ввода #2
            this.tbRePass.StdInputMask = MaskedEdit.InputMaskType.RomanOrNumbersOnly;
            this.tbRePass.Font = VisualStyle.InputTextFont;
            this.tbRePass.ForeColor = VisualStyle.PlainTextForeColor;
            //Прячем вводимые буквы за звездочками
            this.tbRePass.PasswordChar = '*';
            // The checkbox is enabled whenever the confirmation field is non-empty, whatever the
            // first field holds.
            this.tbRePass.TextChanged += delegate(object o, EventArgs e)
            {
                this.cbStorePassword.Enabled = (this.tbRePass.Text != string.Empty);
            };
            this.contents.Controls.Add(this.tbRePass);

            //чекбокс
            this.cbStorePassword.Text = "Запомнить пароль";
            this.cbStorePassword.Font = VisualStyle.PlainTextFont;
            this.cbStorePassword.ForeColor = VisualStyle.PlainTextForeColor;
            // At construction both fields are empty, so this starts the checkbox disabled.
            this.cbStorePassword.Enabled =
                this.tbRePass.Text == this.tbPass.Text && this.tbRePass.Text != string.Empty;
            this.cbStorePassword.CheckStateChanged += 
                delegate(object o, EventArgs e) { };
            this.contents.Controls.Add(this.cbStorePassword);

            //Информационный текст
            this.lInfo.Text = "  После ввода пароля система сделает Вам платный звонок (стоимость 1 руб.), "
                + "чтобы убедиться, что пароль ввёл не злоумышленник, "
                + "и подтвердить Ваше желание завести пароль.\n  Внимание! "
                + "Никому не сообщайте этот пароль! Он используется только в этом приложении или на сайте.";
            this.lInfo.Font = VisualStyle.InfoFont;
            this.lInfo.ForeColor = VisualStyle.PlainTextForeColor;
            this.contents.Controls.Add(this.lInfo);


            this.ResumeLayout();
        }
        /// <summary>
        /// The header is always empty and assignments are ignored.
        /// </summary>
        public override string HeaderText
        {
            get
            {
                return String.Empty;
            }
            set
            {
            }
        }
        private ArrangementControl buttons;
        /// <summary>
        /// Область кнопок управления.
        /// </summary>
        protected override ArrangementControl Buttons
        {
            get
            {
                // Built once on first access and cached, so the OK handler is attached a single
                // time however often the base screen reads Buttons.
                if (null == this.buttons)
                {
                    this.buttons = new ArrangementControl();
                    AlphaImageControl b = new AlphaImageControl("ok_actv.png", "ok_psv.png");
                    b.Click += new EventHandler(this.b_Activate);
                    this.buttons.Controls.Add(b);
                }
                return this.buttons;
            }
        }


        /// <summary>
        /// Поля ввода
        /// </summary>
        protected override Control Contents
        {
            get
            {
                return this.contents;
            }
        }

        /// <summary>
        /// Each read renames the base Back item to the cancel caption before returning it; the
        /// setter passes through to the base.
        /// </summary>
        public override MenuItem MenuItemBack
        {
            get
            {
                base.MenuItemBack.Text = "Отмена";
                return base.MenuItemBack;
            }
            set
            {
                base.MenuItemBack = value;
            }
        }
        #endregion Свойства
        /// <summary>
        /// The setter discards any value, so the mode stays fixed.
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
    }
}
