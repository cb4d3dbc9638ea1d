using System;
using System.Windows.Forms;
using System.Drawing;
using IXTADOR.Core;
using OpenNETCF.Drawing;

namespace IXTADOR.Interface.PPC
{
    /// <summary>
    /// Абстрактный класс объектов, расширяющих класс TypicalScreen
    /// </summary>
    public abstract class TypicalScreen : Control, IScreenable
    {
        #region Abstract members

        /// <summary>
        /// Заголовок view
        /// </summary>
        public abstract string HeaderText { get; set; }

        /// <summary>
        /// Доступ к кнопкам в самом низу
        /// </summary>
        abstract protected ArrangementControl Buttons { get; }
        /// <summary>
        /// Доступ к основному контейнеру для элементов контролов
        /// </summary>
        abstract protected Control Contents { get; }

        /// <summary>
        /// Режим изменения размеров элементов контролов
        /// </summary>
        public abstract ContentsResizeMode ResizeMode { get; set; }

        #endregion

        #region Statics

        /// <summary>
        /// Возможные варианты изменения размеров элементов контролов
        /// </summary>
        public enum ContentsResizeMode
        {
            /// <summary>
            /// No automatic layout of the child controls.
            /// </summary>
            None,
            /// <summary>
            /// Every child is stretched to the content width, and labels also get a height that
            /// fits their text.
            /// </summary>
            ResizeAll,
            /// <summary>
            /// Only labels are resized and wrapped; other controls keep their own width.
            /// </summary>
            ResizeLabelsOnly,
        }

        #endregion

        #region Events

        /// <summary>
        /// Событие "нажатие кнопи назад"
        /// </summary>
        public event CompleteEventHandler GoBackEvent;

        #endregion


        /// <summary>
        /// Создаёт экземпляр
        /// </summary>
        public TypicalScreen()
        {
            // создаёт графику dot net
            graph = CreateGraphics();

            // создаёт реальную графику компактного фреймворка
            IntPtr hdc = graph.GetHdc();
            gex = GraphicsEx.FromHdc(hdc);
            graph.ReleaseHdc(hdc);
            // получаем высоту заголовка
            headerHeight = (int)graph.MeasureString("A", VisualStyle.HeaderFont).Height;

            // Centred on both axes by default. OnResize moves the text to the top line when the
            // header needs two lines, and does not switch back.
            strFormat = new StringFormat();
            strFormat.Alignment = StringAlignment.Center;
            strFormat.LineAlignment = StringAlignment.Center;

            // добавляем к списку контролов контент
            Controls.Add(Contents);
            // задаём ему фоновый цвет
            Contents.BackColor = VisualStyle.ContentsBackgroundColor;
            // и цвет текста, иначе надписи берут цвет формы
            Contents.ForeColor = VisualStyle.PlainTextForeColor;

            // если есть нижние кнопки - добавляем её
            if (Buttons != null)
                Controls.Add(Buttons);
        }

        /// <summary>
        /// Уничтожает экземпляр
        /// </summary>
        ~TypicalScreen()
        {
            // освобождаем
            graph.Dispose();
            // Runs on the finalizer thread, in no fixed order with the control's own disposal.
            gex.Dispose();
            strFormat.Dispose();
        }

        /// <summary>
        /// Отрисовка рамки и текста
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Under Mono the drawing surface keeps the size it was made with, and a hidden screen is
            // resized before its window: make it anew for each paint
            gex.Dispose();
            graph.Dispose();
            graph = CreateGraphics();
            gex = GraphicsEx.FromControl(this);
            // отступ прямоугольника
            int hOffset = 1;
            // One-pixel inset, so the header and the rounded frame stay inside the client edges.
            int wOffset = 1;

            // прибавка
            int buttonsHeight = Buttons == null ? 0 : Buttons.Height;

            // вычисляем прямоугольник для заголовка
            Rectangle headerRect = new Rectangle(hOffset, wOffset,
                ClientRectangle.Width - 2 * hOffset, headerHeight - 2 * wOffset);

            // вычисляем прямоугольник для рамки
            Rectangle frameRect = new Rectangle(hOffset,
                headerHeight + wOffset,
                ClientRectangle.Width - 2 * hOffset,
                ClientRectangle.Height - buttonsHeight - headerHeight - 2 * wOffset);

            // если доступно рисование заголовка - рисуем
            if (drawHeader)
                // отрисовываем заголовок
                graph.DrawString(HeaderText, VisualStyle.HeaderFont,
                    new SolidBrush(headerColor), headerRect, strFormat);

            // отрисовываем рамку
            gex.DrawRoundRectangle(new PenEx(Color.Black), frameRect, new Size(10, 10));

            // The frame and header are painted before the base handler, so Paint subscribers draw
            // on top of them.
            base.OnPaint(e);
        }

        /// <summary>
        /// Отрисовка заднего фона
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // With bottom buttons the gradient covers the whole screen height, so the colour at
            // the buttons' top edge matches the screen and not just this control.
            Bitmap screenImage = null;
            Graphics screenGraph = null;

            // Buttons.TopColor is taken from the same gradient at Buttons.Location.Y, so the
            // button strip blends into the background.
            if (Buttons != null)
            {
                // получаем размер рабочего экрана
                Rectangle wa = ScreenManager.ScreenBounds;

                // создаём битмэп по размеру рабочей области
                screenImage = new Bitmap(wa.Width, ScreenManager.ScreenBounds.Height);

                // получаем из битмэпа графическую поверхность
                screenGraph = Graphics.FromImage(screenImage);

                // отрисовываем градиент
                GradientFill.Fill(screenGraph, ScreenManager.ScreenBounds,
                    VisualStyle.BackgroundColor1, VisualStyle.BackgroundColor2, GradientFill.FillDirection.TopToBottom);

                // присваиваем значение пикселя битмапа краю элемента для однородности заднего фона
                Buttons.TopColor = screenImage.GetPixel(0, Buttons.Location.Y);
            }
            else
            {
                // создаём битмэп по размерам контрола
                screenImage = new Bitmap(Width, Height);

                // получаем из битмэпа графическую поверхность
                screenGraph = Graphics.FromImage(screenImage);

                // отрисовываем градиент
                GradientFill.Fill(screenGraph, ClientRectangle,
                    VisualStyle.BackgroundColor1, VisualStyle.BackgroundColor2, GradientFill.FillDirection.TopToBottom);
            }
            // копируем битмап в графику события отрисовки фона
            e.Graphics.DrawImage(screenImage, 0, 0);

            // освобождаем битмэп и графику при выходе
            screenGraph.Dispose();
            // Both are created on every background paint and disposed here, so nothing outlives
            // the paint call.
            screenImage.Dispose();
        }

        /// <summary>
        /// При изменении размера центрируем контрол записей
        /// </summary>
        /// <param name="e"></param>
        protected override void OnResize(EventArgs e)
        {
            // Creating the handle in the constructor resizes before graph is set
            if (graph == null)
                return;
            // расположение основного контрола
            int hOffset = 5;
            // A 5-pixel margin around Contents, inside the 1-pixel frame drawn in OnPaint.
            int wOffset = 5;

            // если заголовок содержит строку
            drawHeader = HeaderText != null && HeaderText != string.Empty;

            // если не включён режим рисования заголовка
            if (!drawHeader)
                // считаем что высота заголовка равна нулю
                headerHeight = 0;
            // иначе
            else
            {
                // файнгер Compact Framework не реализует функцию CalculateRect
                // для Direct Draw, что приводит к тому, что измерения текста
                // получаются некорректными, и приходится их подгонять эмпирически.
                // При отрисовке кириллич.текста измерения выдаются правильными.
                // 2008-01-07

                SizeF sizeF = graph.MeasureString("X", VisualStyle.HeaderFont);
                // Header height estimate: with a glyph of 8 by 12 and a 20-character title, width
                // = 9 * 20 = 180 and height = 180 / 12 + 12 = 27, which counts as two lines
                // because 27 - 12 > 12.
                Size headerOneSymbolSize = sizeF.ToSize();
                // HeaderText is non-empty on this branch, so Length is safe here.
                int headerLength = HeaderText.Length;
                // высота линии в заголовке
                int oneH = headerOneSymbolSize.Height;
                // ширина заголовка
                int headerWidth = (headerOneSymbolSize.Width + 1) * headerLength;
                // высота заголовка
                headerHeight = headerWidth / oneH + oneH;

                // если требуется вывести заголовок на 2 строках
                // устанавливаем выравнивание в строке, иначе - оставляем по центру
                if (headerHeight - oneH > oneH)
                {
                    // Two-line headers are aligned to the top so that the first line is not cut
                    // off.
                    strFormat.Alignment = StringAlignment.Center;
                    strFormat.LineAlignment = StringAlignment.Near;
                }
            }

            // если есть кнопки снизу
            if (Buttons != null)
            {
                // растягиваем по ширине
                Buttons.Size = new Size(ClientRectangle.Width, 50);

                // выравниваем в самом низу
                Buttons.Location = new Point(
                    Bounds.Width / 2 - Buttons.Width / 2, Bounds.Bottom - Buttons.Height);

                // выравниваем контэйнер контролов
                Contents.Bounds = new Rectangle(hOffset, headerHeight + wOffset,
                    ClientRectangle.Width - 2 * hOffset,
                    ClientRectangle.Height - Buttons.Height - headerHeight - 2 * wOffset);
            }
            else
            {
                // выравниваем контэйнер контролов
                Contents.Bounds = new Rectangle(hOffset, headerHeight + wOffset,
                    ClientRectangle.Width - 2 * hOffset,
                    ClientRectangle.Height - headerHeight - 2 * wOffset);
            }

            // изменение размеров элементов контролов
            if (ResizeMode != ContentsResizeMode.None)
            {
                // вертикальный отступ элементов контрола
                int beginTop = boundsOffsetVertical;

                // общая ширина элементов контрола
                int commonWidth;

                // Children are stacked in the order of Contents.Controls, each placed
                // boundsOffsetVertical below the one before.
                foreach (Control c in Contents.Controls)
                {
                    // расчет ширины контрола с учетом отступов

                    // общая ширина элементов контрола
                    commonWidth = Contents.ClientSize.Width - 2 * boundsOffsetHorizontal;

                    // The field resizeMode (default ResizeAll) decides the stretching below, not
                    // the ResizeMode override that gates this loop.
                    c.Location = new Point(boundsOffsetHorizontal, beginTop);

                    // если режим ресайза "все контролы" - ресайзим
                    if (resizeMode == ContentsResizeMode.ResizeAll)
                        c.Width = commonWidth;

                    // если текущий контрол - текстовый - ресайзим
                    if (c is Label)
                    {
                        // установим ширину
                        c.Width = commonWidth;

                        // получим размер ректа описывающего текст
                        Size s = graph.MeasureString(c.Text, c.Font).ToSize();

                        // Если значение параметра Label - нуль,
                        // то назначем размер контрола, как текстовый прямоугольник
                        if (c.Text.Trim() == string.Empty)
                            s.Height = c.Height;
                        // расчитываем, сколько строк должна занимать метка,
                        // для отображения текста
                        double w = Convert.ToDouble(s.Width);
                        // Line count = text width / label width, rounded up. For example, 250 /
                        // 100 gives 3 lines. A text that is at most 2 px wider than the label, or
                        // narrower, takes 1 line.
                        double cw = Convert.ToDouble(c.Width);
                        // A zero-width label counts as one line, which avoids dividing by zero.
                        double hres = 0;
                        if (cw != 0)
                        {
                            if (Math.Abs(w) - Math.Abs(cw) < 2)
                                hres = 1;
                            else
                                hres = w / cw;
                        }
                        else
                            hres = 1;

                        // если у метки есть признак длинного текста - набавляем строку
                        if (c.Tag is bool && (bool)c.Tag)
                            hres++;

                        // округляем вверх
                        double dhres = Math.Ceiling(hres);

                        // получаем необходимую высоту метки для отображения
                        // всего текста

                        c.Height = (int)dhres * s.Height;
                    }

                    // расчитываем положение следующего контрола
                    beginTop += c.Height + boundsOffsetVertical;
                }
            }

            // Layout is finished before the base handler raises Resize, so subscribers see final
            // bounds.
            base.OnResize(e);
        }

        /// <summary>
        /// Обновление контрола
        /// </summary>
        public override void Refresh()
        {
            // Refresh also redoes the layout, so changes to label text or the header show up in
            // the sizes.
            base.Refresh();

            // OnResize also recomputes drawHeader and headerHeight from HeaderText.
            OnResize(EventArgs.Empty);
        }

        /// <summary>
        /// Вызывается при получении фокуса
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            // Focus is passed on to the content container so that keyboard input goes to the
            // fields.
            base.OnGotFocus(e);

            if (Contents != null)
                Contents.Focus();
        }


        /// <summary>
        /// Обработчик нажатия кнопки на manu "Назад"
        /// </summary>
        protected virtual void OnBack(Object sender, EventArgs e)
        {
            // оповещаем о событии "назад"
            if (GoBackEvent != null)
            {
                // объект аргументов
                CompleteEventArgs ca = new CompleteEventArgs(false);

                // оповещаем
                GoBackEvent(this, ca);

                // выходим, если событие обработано
                if (ca.Handled)
                    return;
            }

            // стандартная обработка - уходим назад
            ScreenManager.GoBack();
        }

        /// <summary>
        /// Элемент меню, отвечающий за возвращение к предыдущему экрану
        /// </summary>
        public virtual MenuItem MenuItemBack
        {
            // The text is chosen once, when the item is first created. On the only screen in the
            // stack it reads as exit, otherwise as back.
            get
            {
                if (miBack == null)
                {
                    miBack = new MenuItem();
                    // MenuItemBack is read again here while miBack is already set, so this does
                    // not recurse.
                    if (ScreenManager.Count == 1)
                        MenuItemBack.Text = "Выйти";
                    else
                        MenuItemBack.Text = "Назад";
                    miBack.Click += new EventHandler(OnBack);
                }

                return miBack;
            }
            set
            {
                // Replacing the item does not carry its Click handler over, and does not update a
                // menu that has already been built.
                if (miBack != value)
                    miBack = value;
            }
        }

        /// <summary>
        /// Главное меню возврата назад, которое будет показано
        /// </summary>
        public virtual MainMenu Menu
        {
            // The menu is built once, with whatever MenuItemBack returns at that moment.
            get
            {
                if (mainMenu == null)
                {
                    mainMenu = new MainMenu();
                    mainMenu.MenuItems.Add(MenuItemBack);
                }
                return mainMenu;
            }
        }

        /// <summary>
        /// Part of IScreenable: the screen is its own control.
        /// </summary>
        public Control Control
        {
            get { return this; }
        }

        #region Private Data

        /// <summary>
        /// Главное меню
        /// </summary>
        private System.Windows.Forms.MainMenu mainMenu;
        /// <summary>
        /// Элемент меню для возврата к предыдущему экарну
        /// </summary>
        private System.Windows.Forms.MenuItem miBack;
        /// <summary>
        /// Высота высоты заголовка
        /// </summary>
        private int headerHeight = -1;

        /// <summary>
        /// Режим изменения размера элементов контрола
        /// </summary>
        private ContentsResizeMode resizeMode = ContentsResizeMode.ResizeAll;

        /// <summary>
        /// Описывает строку форматирования текста для элементов контролов
        /// </summary>
        private StringFormat strFormat;

        /// <summary>
        /// Дополнительный относительный горизонтальный отступ элементов
        /// от границы контрола, в который они помещены
        /// </summary>
        protected int boundsOffsetHorizontal = 5;
        /// <summary>
        /// Дополнительный относительный вертикальный отступ элементов
        /// от границы контрола, в который они помещены
        /// </summary>
        protected int boundsOffsetVertical = 3;
        /// <summary>
        /// Отступы элементов, которые экран располагает сам
        /// </summary>
        protected int offsetLeft = 5, offsetTop = 3, btnSpace = 5;

        /// <summary>
        /// Цвет заголовка, который устанавливается для data binding
        /// </summary>
        protected Color headerColor = VisualStyle.HeaderForeColor;

        /// <summary>
        /// Флаг отрисовки заголовка
        /// </summary>
        private bool drawHeader;

        /// <summary>
        /// Графика фреймворка
        /// </summary>
        private GraphicsEx gex;
        /// <summary>
        /// Графика dot net
        /// </summary>
        private Graphics graph;

        #endregion
    }
}
