/*
 * Modal wait window that shows a title and an animated image over the current screen. The
 * constructor disables that screen and its direct children through the main form's Invoke,
 * disables the input panel and starts the animation. When the progress generator completes, the
 * base class calls OnComplete: it goes back, stops the animation and enables the screen that is
 * current after going back. Resize, paint and completion all move to the UI thread when called
 * from another thread. The optional Cancel menu item calls OnCancel, which shuts the generator
 * down.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using IXTADOR.Core;
using OpenNETCF.Windows.Forms;

namespace IXTADOR.Interface.PPC
{
    /// <summary>
    /// Модальное окно с прогресс-баром.
    /// </summary>
    public class ModalProgressScreen : VirtualProgressControl, ISipScreenable
    {
        private string status = string.Empty;
        private string action = string.Empty;

        private AnimateCtl animator;

        /// <summary>
        /// Title area, computed in SafeResize and used by SafePaint.
        /// </summary>
        private Rectangle titleR = new Rectangle();
        private StringFormat sf = new StringFormat();
        private ImageAttributes imageAttr = new ImageAttributes();

        /// <summary>
        /// Read only when Menu is first built. The two-argument constructor sets it after the base
        /// constructor has run, so it must be set before Menu is first read.
        /// </summary>
        private bool canCancel = true;

        /// <summary>
        /// Конструктор по умолчанию. Создаёт окно с заданным прогресс-баром.
        /// </summary>
        /// <param name="generator">Прогресс-бар.</param>
        public ModalProgressScreen(IProgressGenerator generator)
            : base(generator)
        {
            this.DisableBackground();

            // Keeps the on-screen keyboard unavailable while the window is shown.
            ScreenManager.InputPanel.Enabled = false;

            sf.Alignment = sf.LineAlignment = StringAlignment.Center;
            this.animator = new AnimateCtl();
            this.animator.Image = ResourceManager.LoadBitmap("qw.png");
            // The image is split into frames 40 pixels wide.
            this.animator.FrameWidth = 40;
            this.animator.Height = 42;
            Controls.Add(animator);
            this.animator.StartAnimation();
        }
        /// <summary>
        /// Выводит информацию на окно про получение данных с сервера.
        /// </summary>
        /// <param name="generator">Прогресс-бар</param>
        /// <param name="canCancel">True - пользователю разрешается отменить операцию, false - в противном случае.</param>
        public ModalProgressScreen(IProgressGenerator generator, bool canCancel)
            : this(generator)
        {
            this.canCancel = canCancel;
        }

        private void DisableBackground()
        {
            // Invoke runs on the main form's thread and waits. Only the current screen and its
            // direct children are disabled; deeper descendants are not changed.
            ScreenManager.MainForm.Invoke(new EventHandler(delegate(object sender, EventArgs e)
            {
                ScreenManager.CurrentScreen.Control.Enabled = false;
                foreach (Control child in ScreenManager.CurrentScreen.Control.Controls)
                    child.Enabled = false;
            }));
        }

        private void EnableBackground()
        {
            // Runs after GoBack in SafeComplete, so it enables whichever screen is current at that
            // moment.
            ScreenManager.MainForm.Invoke(new EventHandler(delegate(object sender, EventArgs e)
            {
                ScreenManager.CurrentScreen.Control.Enabled = true;
                foreach (Control child in ScreenManager.CurrentScreen.Control.Controls)
                    child.Enabled = true;
            }));
        }

        protected override void OnResize(EventArgs e)
        {
            // Resize may arrive from a worker thread, so the layout work runs on the control's own
            // thread.
            if (InvokeRequired)
            {
                this.Invoke(new EventHandler(this.SafeResize));
                return;
            }

            this.SafeResize(this, e);
        }

        private void SafeResize(object sender, EventArgs e)
        {
            // Size is a fraction of the screen, centred in the main form. A 240 by 320 screen
            // gives 175 by 214.
            this.Width = (int)(ScreenManager.ScreenBounds.Width * 0.73);
            this.Height = (int)(ScreenManager.ScreenBounds.Height * 0.67);

            Point location = new Point(ScreenManager.MainForm.Width / 2 - Width / 2, ScreenManager.MainForm.Height / 2 - Height / 2);
            Bounds = new Rectangle(location.X, location.Y, Width, Height);
            
            // Height of one line of title font plus 5, doubled to leave room for a two-line title
            // that starts 15 pixels down.
            int titleHeight = (int)CreateGraphics().MeasureString("Z", VisualStyle.TitleFont).Height;
            titleHeight += 5;
            titleR = new Rectangle(0, 15, Width, 2 * titleHeight);

            // The animation is centred vertically, but it is moved to 10 pixels below the title
            // area if it would overlap the title.
            int center = this.Height / 2 - animator.Height / 2;
            if (center < titleR.Bottom)
                center = titleR.Bottom + 10;

            this.animator.Location = new Point(Width / 2 - animator.Width / 2, center);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (InvokeRequired)
            {
                this.Invoke(new EventHandler(this.SafePaint));
                return;
            }

            this.SafePaint(this, e);
        }

        private void SafePaint(object sender, EventArgs e)
        {
            OpenNETCF.Drawing.GraphicsEx gex = OpenNETCF.Drawing.GraphicsEx.FromControl(this);
            // Draws a navy border with 20 by 20 rounded corners around the clip rectangle, then
            // TITLE centred in the title area.
            gex.DrawRoundRectangle(new OpenNETCF.Drawing.PenEx(Color.Navy),
                ((PaintEventArgs)e).ClipRectangle, new Size(20, 20));

            ((PaintEventArgs)e).Graphics.DrawString(TITLE, VisualStyle.TitleFont, new SolidBrush(VisualStyle.PlainTextForeColor), titleR, sf);

            gex.Dispose();
        }

        /// <summary>
        /// Left empty, so the background is never erased before painting.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        #region IScreenable impl

        public Control Control
        {
            get
            {
                return this;
            }
        }

        private MainMenu mmenu = null;
        public MainMenu Menu
        {
            get
            {
                // The menu is built once. Without canCancel it is an empty menu.
                if (mmenu == null)
                {
                    mmenu = new MainMenu();
                    if (canCancel)
                    {
                        MenuItem cancel = new MenuItem();
                        cancel.Text = "Отменить";
                        // Cancel calls the base OnCancel, which shuts the generator down.
                        cancel.Click += new EventHandler(OnCancel);
                        mmenu.MenuItems.Add(cancel);
                    }
                }

                return mmenu;
            }
        }

        public bool HandleSip
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Вызывается когда прогресс-бар закончил свою работу.
        /// Закрывает данное окно.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnComplete(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                this.Invoke(new EventHandler(this.SafeComplete));
                return;
            }

            this.SafeComplete(this, EventArgs.Empty);
        }

        private void SafeComplete(object sender, EventArgs e)
        {
            // The order matters: go back first, so that EnableBackground re-enables the screen
            // that is current after leaving this window.
            ScreenManager.GoBack();
            this.animator.StopAnimation();
            this.EnableBackground();
        }

        #endregion
    }
}
