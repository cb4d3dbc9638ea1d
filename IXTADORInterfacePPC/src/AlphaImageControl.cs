using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.IO;


namespace IXTADOR.Interface.PPC
{
    /// <summary>
    /// Кнопка с поддержкой соответствующего alpha img формата
    /// </summary>
    public class AlphaImageControl : UserControl
    {
        /// <summary>
        /// Only the designer container is disposed; the AlphaImage fields are not.
        /// </summary>
        IContainer components;

        /// <summary>
        /// Обычная кнопка
        /// </summary>
        private AlphaImage _imageNormal = null;

        /// <summary>
        /// Нажатая кнопка
        /// </summary>
        private AlphaImage _imagePressed = null;
        /// <summary>
        /// Текущая кнопка
        /// </summary>
        private AlphaImage _imageCurrent = null;

        /// <summary>
        /// Наименование файла
        /// </summary>
        private string _imagePath = null;

        /// <summary>
        /// Наименование ресурса в 
        /// </summary>
        private string _imageResource = null;

        /// <summary>
        /// Текст, если нет картинок
        /// </summary>
        private string _text = null;


        /// <summary>
        /// Освобождает ресурсы
        /// </summary>
        /// <param name="disposing">True, если ресурсы, которые администрируются,
        /// должны быть освобождены</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Dpi;
        }

        #endregion


        /// <summary>
        /// Конструктор с повторением признака
        /// </summary>
        public AlphaImageControl()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Конструктор с ресурсами
        /// </summary>
        /// <param name="actv">Ресурс обычной кнопки</param>
        /// <param name="psv">Ресурс нажатой кнопки</param>
        public AlphaImageControl(string actv, string psv)
        {
            // заранее подгружаем сборку, чтобы не вызвать исключение
            Assembly a = ResourceManager.asm;

            // The resource name is ResourceManager.res, then a dot, then the file name.
            AlphaImage img = AlphaImage.CreateFromAssemblyResource(a, ResourceManager.res + "." + actv);
            if (img != null)
            {
                // Setting ImageNormal resizes the control to the image and hides the control.
                this.ImageNormal = img;
                this._imageCurrent = img;
            }
            else
            {
                // Without the image, the resource name itself becomes the text drawn in OnPaint.
                this._text = actv;
                ///опять подгонка размеров кнопок в случае отсуствия имени файла кнопки
                this.Size = new Size(118, 45); // подобран визуально
            }
            img = null;

            // The pressed image, if it loads, sets the size last, so that size wins.
            img = AlphaImage.CreateFromAssemblyResource(a, ResourceManager.res + "." + psv);
            if (img != null)
            {
                this.ImagePressed = img;
            }
        }

        /// <summary>
        /// Конструктор с заданным текстом
        /// </summary>
        /// <param name="text">Текст кнопки</param>
        public AlphaImageControl(string actv, string psv, string text)
            : this(actv, psv)
        {
            // This text is drawn only when the normal image is missing.
            this._text = text;
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // A control that has an image paints nothing itself; its parent draws it through Draw.
            if (this._imageCurrent == null)
                e.Graphics.DrawString(this._text, new Font(FontFamily.GenericMonospace, 8, FontStyle.Underline), new SolidBrush(Color.Black), 0, 0);
        }

        private void Parent_Paint(object sender, PaintEventArgs e)
        {
            if (this._imageCurrent != null)
                return;

            this.Visible = true;
        }

        /// <summary>
        /// Отрисовка в соответствии с текущим состоянием
        /// </summary>
        /// <param name="g">Графика</param>
        public void Draw(Graphics g)
        {
            if (this._imageCurrent != null)
            {
                // The third and fourth arguments are width and height, but here they include Left
                // and Top. For example, with Left = 10 and a 40-px-wide image the width passed is
                // 50.
                Rectangle r =
                    new Rectangle(this.Left, this.Top, this._imageCurrent.Size.Width + this.Left, this._imageCurrent.Size.Height + this.Top);
                this._imageCurrent.Draw(g, r);
            }
            else
                this.Visible = true;
        }

        /// <summary>
        /// Обычная кнопка
        /// </summary>
        public AlphaImage ImageNormal
        {
            get
            {
                return this._imageNormal;
            }
            set
            {
                this._imageNormal = value;
                this._imageCurrent = value;
                // A null value throws here, for example when a resource or file is not found.
                this.Size = this._imageNormal.Size;

                // Hidden because the parent draws the image through Draw.
                this.Visible = false;
                this.Refresh();
            }
        }


        /// <summary>
        /// Нажатая кнопка
        /// </summary>
        public AlphaImage ImagePressed
        {
            get
            {
                return this._imagePressed;
            }
            set
            {
                this._imagePressed = value;
                this.Size = this._imagePressed.Size;

                this.Visible = false;
                this.Refresh();
            }
        }

        /// <summary>
        /// Картинка из папки приложения
        /// </summary>
        public string RelativeImageFilePath
        {
            get
            {
                return this._imagePath;
            }
            set
            {
                this._imagePath = value;
                // CodeBase gives the folder of the running assembly, so the path is relative to
                // the application directory.
                string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);

                this.ImageNormal = AlphaImage.CreateFromFile(path + "\\" + value);
            }
        }

        /// <summary>
        /// Картинка, внедрённая в сборку
        /// </summary>
        public string ExecutingAssemblyResourceName
        {
            get
            {
                return this._imageResource;
            }
            set
            {
                this._imageResource = value;
                this.ImageNormal = AlphaImage.CreateFromAssemblyResource(Assembly.GetExecutingAssembly(), this._imageResource);
            }
        }

        /// <summary>
        /// Отпускание кнопки (мышки)
        /// </summary>
        public void Up()
        {
            // Возвращаем обычное изображение
            this._imageCurrent = this._imageNormal;
            // Clicks are raised from Up, so whoever calls Down and Up drives the button's Click.
            this.OnClick(EventArgs.Empty);
        }

        /// <summary>
        /// Нажатие кнопки (мышки)
        /// </summary>
        public void Down()
        {
            // With no pressed image the normal one stays shown.
            if (this._imagePressed != null)
                this._imageCurrent = this._imagePressed;
        }
    }
}
