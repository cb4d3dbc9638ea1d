/*
 * Screen that offers to create a password, with Create and Skip buttons and a checkbox to stop the
 * offer appearing. Either button first runs Complete, which stores the inverted checkbox state in
 * the user config and saves it. Create then moves forward to a PasswordCreator and relays that
 * screen's Complete event as PasswordCreated. Skip raises Skip. Both events are raised with a null
 * sender and empty args.
 */
using System;
using System.Text;
using System.Windows.Forms;
using IXTADOR.Core;


namespace IXTADOR.Interface.PPC
{

    public class PasswordTip : TypicalScreen, IAScreenable
    {

        #region События
        /// <summary>
        /// Событие, сигнализирующее о
        /// нажатии на кнопку Пропустить
        /// </summary>
        public event EventHandler Skip;
        
        /// <summary>
        /// Событие, сигнализирующее о
        /// создании пароля
        /// </summary>
        public event EventHandler PasswordCreated;
        #endregion

        #region Обработчики событий
        /// <summary>
        /// Обработчик события, сигнализирующего о создании 
        /// пароля.
        /// Запускает контроллер для создания пароля
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCreate(object sender, EventArgs e)
        {
            // Config is saved before leaving this screen, so the checkbox choice is kept whatever
            // happens on the next screen.
            this.Complete();
            //Запуск и настройка компонента создания пароля
            PasswordCreator pc = new PasswordCreator();
            ScreenManager.MoveForward(pc);
            // The handler is attached after MoveForward returns. PasswordCreated fires only when
            // the creator raises Complete and a subscriber exists.
            pc.Complete += delegate(object o, EventArgs ea)
            {
                if (this.PasswordCreated != null)
                    this.PasswordCreated(null, EventArgs.Empty);
            };
        }

        /// <summary>
        /// Обработчик события < пропустить >
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSkip(object sender, EventArgs e)
        {
            this.Complete();
            // The null check keeps Skip from throwing when nobody has subscribed.
            if (this.Skip != null)
                this.Skip(null, EventArgs.Empty);
        }

        /// <summary>
        /// Обработчик события, сигнализирующего о 
        /// завершении работы экрана.
        /// </summary>
        private void Complete()
        {
            // Checked means stop asking, so the flag is stored inverted: ticking the box stores
            // showPassTip as false.
            Global.User.Config.showPassTip = !this.cbShowPasswordTip.Checked;
            Storage.Save(Global.User);
        }
        #endregion
        
        #region Конструктор
        public PasswordTip()
        {
            this.contents.AutoScroll = true;
            StringBuilder sb = new StringBuilder();
            sb.Append("  Обратите внимание, что у Вас есть возможность оплачивать услуги без подтверждающих звонков. ");
            sb.Append("Достаточно создать пароль - он обеспечивает дополнительную защиту вместе с PIN-кодом.");
            sb.Append("\n  Для того, что бы создать пароль сейчас - нажмите \"Создать\".");
            this.lInfo.Text = sb.ToString();
            // Contents returns the contents field, which its initializer has already built, so the
            // label takes the panel's background color.
            this.lInfo.BackColor = this.Contents.BackColor;
            this.lInfo.ForeColor = VisualStyle.PlainTextForeColor;
            this.lInfo.Font = VisualStyle.PlainTextFont;
            this.contents.Controls.Add(this.lInfo);

            //Чек-бокс об отмене дальнейших запросов
            this.cbShowPasswordTip.Text = "Больше не спрашивать";
            this.cbShowPasswordTip.Font = VisualStyle.SettingsFont;
            this.cbShowPasswordTip.ForeColor = VisualStyle.PlainTextForeColor;
            // Starts unticked, so showPassTip is saved as true unless the user ticks it.
            this.cbShowPasswordTip.Checked = false;
            this.contents.Controls.Add(this.cbShowPasswordTip);
        }

        #endregion Конструктор
        #region Контроллер поведения
        /// <summary>
        /// Вызывается при показе экрана; отключает программную клавиатуру
        /// </summary>
        public void OnShow()
        {
            // Unlike PasswordCreator, this screen turns the soft input panel off; it has no text
            // input.
            ScreenManager.InputPanel.Enabled = false;
        }

        public bool HandleSip
        {
            get { return true; }
        }
        #endregion Контроллер поведения

        #region Контролы
        private ScrollableControl contents = new ScrollableControl();
        private Label lInfo = new Label();
        private CheckBox cbShowPasswordTip = new CheckBox();

        public override string HeaderText
        {
            // Header is null rather than empty, and assignments are ignored.
            get { return null; }
            set { }
        }

        private ArrangementControl buttons;
        private MainMenu mainMenu;
        protected override ArrangementControl Buttons
        {
            get
            {
                // Both buttons are made once on first access and reused, so their click handlers
                // are attached only once.
                if (this.buttons == null)
                {
                    this.buttons = new ArrangementControl();
                    //Кнопка "Создать"
                    AlphaImageControl b = new AlphaImageControl("make_actv.png", "make_psv.png", "Создать");
                    b.Click += new EventHandler(OnCreate);
                    this.buttons.Controls.Add(b);
                    //Кнопка "Пропустить"
                    AlphaImageControl b2 = new AlphaImageControl("skip_actv.png", "skip_psv.png");
                    b2.Click += new EventHandler(OnSkip);
                    this.buttons.Controls.Add(b2);
                }
                return this.buttons;
            }
        }

        // Прокручиваемый экран, содержащий информационный текст.
        protected override System.Windows.Forms.Control Contents
        {
            get { return this.contents; }
        }
        #endregion Контролы

        #region  Свойства
        /// <summary>
        /// The setter discards any value, so the mode stays fixed.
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
        #endregion         
    }
}
