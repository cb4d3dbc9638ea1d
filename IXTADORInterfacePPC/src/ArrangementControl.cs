/*
 * Lays out child buttons of one fixed size in a grid and paints the whole control itself from a
 * cached bitmap with a top-to-bottom gradient behind the buttons. OnResize places every child and
 * sets needRedraw. The next OnPaint then rebuilds the bitmap through Redraw; any other OnPaint
 * just draws the bitmap. Mouse down finds the child under the point, calls Down on it and
 * remembers it, so that mouse up can call Up on that same child. Redraw and the mouse handlers
 * cast every child to AlphaImageControl, so a child of any other type makes the foreach throw.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace IXTADOR.Interface.PPC
{
    /// <summary>
    /// Контрол, предназначенный для размещения кнопочек внутри экрана.
    /// Автоматически рассчитывает размер, количество кнопок в строке/колонке.
    /// </summary>
    public class ArrangementControl : Control
    {
        /// <summary>
        /// Every child is laid out as if it had this size, whatever its own size is. An empty size
        /// makes OnResize do nothing.
        /// </summary>
        private Size pilotSize = new Size(118, 45);
        private Color topColor = VisualStyle.BackgroundColor1;
        private Color bottomColor = VisualStyle.BackgroundColor2;

        /// <summary>
        /// When true, layout always uses a single column, whatever the width.
        /// </summary>
        private bool oneColumn = false;

        /// <summary>
        /// Holds the child pressed on mouse down until mouse up. Up therefore reaches that child
        /// even if the pointer was released somewhere else.
        /// </summary>
        private AlphaImageControl pressedButton = null;

        /// <summary>
        /// When true, OnResize ignores the width and uses a fixed 2 by 3 grid centred in the
        /// control.
        /// </summary>
        bool mainScreenVga;
        /// <summary>
        /// Offscreen image of the whole control. Redraw disposes it and replaces it each time.
        /// </summary>
        private Bitmap _buffer = null;

        /// <summary>
        /// Set by layout and by the colour setters so that the next OnPaint rebuilds the buffer
        /// instead of drawing a stale one.
        /// </summary>
        private bool needRedraw = false;

        /// <summary>
        /// Конструктор по умолчанию.
        /// Количество колонок рассчитывается по ширине контрола;
        /// чтобы расположить кнопки в одну колонку, нужно установить свойство OneColumn.
        /// </summary>
        public ArrangementControl()
        {
        }

        /// <summary>
        /// Конструктор для VGA-устройств в портретном режиме.
        /// </summary>
        /// <param name="mainScreenVga"></param>
        public ArrangementControl(bool mainScreenVga)
        {
            this.mainScreenVga = mainScreenVga;
        }

        protected override void OnResize(EventArgs e)
        {
            int itemsCount = this.Controls.Count;

            // With no children it returns before base.OnResize, so no layout runs and needRedraw
            // stays as it was.
            if (itemsCount == 0)
                return;

            if (pilotSize.IsEmpty)
                return;

            // Columns that fit the width, capped at the item count. Width 240 with 118-wide
            // buttons gives 2 columns, but a single item gets 1.
            int columns = this.ClientRectangle.Width / pilotSize.Width;
            if (columns > itemsCount)
                columns = itemsCount;

            // A client area narrower than one button gives 0 columns, which is raised to 1.
            if (columns == 0 || oneColumn)
                columns = 1;

            // Rounds up, so 5 items in 2 columns give 3 rows.
            int rows = (int)Math.Ceiling((double)itemsCount / (double)columns);
            if (rows == 0)
                rows = 1;

            // The leftover width is split evenly per column, and half of it goes before each
            // button. Width 240 with 2 columns gives (240 - 236) / 2 = 2, so the buttons sit at x
            // = 1 and x = 121. vGap becomes negative when the rows are taller than the client
            // area.
            int hGap = (this.ClientRectangle.Width - columns * pilotSize.Width) / columns;
            int vGap = (this.ClientRectangle.Height - rows * pilotSize.Height) / rows;

            int index = 0;
            int row = 0;

            int offsetX = 0;
            int offsetY = 0;

            if (mainScreenVga == false)
            {
                for (int i = 0; i < itemsCount; i++)
                {
                    // A last button alone in its row of a multi-column grid is shifted right by
                    // half of the cells left empty. With 2 columns and width 240 it lands at 60 + 1
                    // = 61, which is (240 - 118) / 2, the exact centre.
                    if (columns > 1 && itemsCount % columns == 1 && i == itemsCount - 1)
                        offsetX = (columns - 1) * (pilotSize.Width + hGap) / 2;

                    // x = offsetX + hGap/2 + index * (width + hGap), and y is built the same way
                    // from row and vGap.
                    this.Controls[i].Location = new Point(offsetX + hGap / 2 + index * (pilotSize.Width + hGap), offsetY + vGap / 2 + row * (pilotSize.Height + vGap));

                    index++;
                    // After the last column, index wraps to 0 and the next row starts.
                    if (index > columns - 1)
                    {
                        index = 0;
                        row++;
                    }
                }
            }
            else
            {
                // vga-специфичные константы
                rows = 2;
                // These constants replace the computed values, so children past the sixth continue
                // in rows below the centred block.
                columns = 3;
                hGap = 20;
                vGap = 20;
                
                // The block of cells is centred on this point.
                Point center = new Point(ClientRectangle.Width / 2, ClientRectangle.Height / 2);
                
                // w and h count a gap after every cell, so the block is centred including that
                // trailing gap. With 118-wide buttons, w = 3 * 138 = 414 and the first column
                // starts at center.X - 207.
                int w = columns * (pilotSize.Width + hGap);
                int h = rows * (pilotSize.Height + vGap);
                
                for (int i = 0; i < itemsCount; i++)
                {
                    this.Controls[i].Location = new Point(center.X - w / 2 + index * (pilotSize.Width + hGap), center.Y - h / 2 + row * (pilotSize.Height + vGap));

                    index++;
                    if (index > columns - 1)
                    {
                        index = 0;
                        row++;
                    }
                }
            }

            // Positions changed, so the next paint must rebuild the buffer.
            needRedraw = true;
            base.OnResize(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Rebuilds the buffer without drawing it. Redraw ends with Refresh, and that second
            // paint finds needRedraw false and draws the new buffer.
            if (needRedraw)
            {
                needRedraw = false;
                Redraw();
                return;
            }

            // Before the first Redraw there is no buffer, so one is built here.
            if (this._buffer != null)
                e.Graphics.DrawImage(this._buffer, 0, 0);
            else
                Redraw();
        }

        /// <summary>
        /// Disposes the old buffer, creates one the size of the control, fills the gradient, and
        /// has each child draw itself into the buffer. Children are drawn by this method, not by
        /// their own paint.
        /// </summary>
        private void Redraw()
        {
            if (this._buffer != null)
                this._buffer.Dispose();

            this._buffer = new Bitmap(Width, Height);
            Graphics gr = Graphics.FromImage(this._buffer);

            GradientFill.Fill(gr, ClientRectangle, topColor, bottomColor, GradientFill.FillDirection.TopToBottom);
            foreach (AlphaImageControl child in Controls)
                child.Draw(gr);
            gr.Dispose();

            // Triggers OnPaint, which draws the buffer that was just built.
            Refresh();  
        }

        /// <summary>
        /// Background erasing is skipped because the buffer already covers the whole control with
        /// the gradient.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A disabled control ignores presses and does not call the base handler.
            if (!this.Enabled)
                return;

            base.OnMouseDown(e);

            // Bounds are in this control's coordinates, as are e.X and e.Y. The first child that
            // contains the point is pressed, and its new look is redrawn at once.
            foreach (AlphaImageControl child in Controls)
            {
                if (child.Bounds.Contains(new Point(e.X, e.Y)))
                {
                    child.Down();
                    Redraw();
                    pressedButton = child;
                    break;
                }
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (!this.Enabled)
                return;

            base.OnMouseUp(e);

            // Nothing happens if no child was hit on mouse down.
            if (pressedButton != null)
            {
                pressedButton.Up();
                Redraw();
                pressedButton = null;
            }
        }

        /// <summary>
        /// Размер кнопки, по умолчанию.
        /// </summary>
        public virtual Size PilotSize
        {
            get
            {
                return pilotSize;
            }

            set
            {
                // Layout only reruns when the value actually changes.
                if (pilotSize != value)
                {
                    pilotSize = value;
                    // Calls OnResize directly to lay the children out again at the current size.
                    this.OnResize(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Все кнопочки будт расположены в одну колонку.
        /// </summary>
        public bool OneColumn
        {
            get
            {
                return oneColumn;
            }

            set
            {
                if (oneColumn != value)
                {
                    oneColumn = value;
                    // Switching between one column and a computed number of columns needs a full
                    // layout pass.
                    this.OnResize(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Цвет вверху (градиентная заливка).
        /// </summary>
        public Color TopColor
        {
            get
            {
                return topColor;
            }
            set
            {
                if (topColor != value)
                {
                    topColor = value;

                    // A colour change does not move the buttons, so only the buffer is marked
                    // stale before repainting.
                    needRedraw = true;
                    this.Refresh();
                }
            }
        }

        /// <summary>
        /// Цвет внизу (градиентная заливка).
        /// </summary>
        public Color BottomColor
        {
            get
            {
                return bottomColor;
            }

            set
            {
                if (bottomColor != value)
                {
                    bottomColor = value;
                    needRedraw = true;
                    this.Refresh();
                }
            }
        }
    }
}
