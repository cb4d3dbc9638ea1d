/*
 * Draws a row of cells side by side inside the paint call's clip rectangle, giving each cell its
 * own PaintEventArgs over a sub-rectangle, and carries an arbitrary Tag for the caller.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace IXTADOR.Interface.PPC
{
    public class BListItem : IVisible
    {
        /// <summary>
        /// Copied onto every cell at each Draw call, so a value set on a cell directly is
        /// overwritten at the next paint.
        /// </summary>
        public bool drawVerticalSeparator;
        public List<IXTADOR.Interface.PPC.Cell> Cells
        {
            get
            {
                return cells;
            }
        }
        List<Cell> cells = new List<Cell>();
        object tag;
        public object Tag
        {
            get
            {
                return tag;
            }
            set
            {
                tag = value;
            }
        }
        
        public void Draw(PaintEventArgs e)
        {
            int width = e.ClipRectangle.Width;
            int height =e.ClipRectangle.Height;
            int x = e.ClipRectangle.X;
            int y = e.ClipRectangle.Y;
            int cellPadding = 3;
            foreach (Cell cell in cells)
            {
                cell.drawVerticalSeparator = this.drawVerticalSeparator;
                if (cell.Ratio != -1)
                {
                    // A cell whose Ratio is not -1 gets that percentage of the clip width. With a
                    // 200-pixel clip and Ratio 30 it is 60 pixels wide, and the next cell starts
                    // 63 pixels further right after the 3-pixel padding.
                    width = e.ClipRectangle.Width * cell.Ratio / 100;
                    Rectangle rec = new Rectangle(x, y, width, height);
                    cell.Draw(new PaintEventArgs(e.Graphics, rec));
                    x += width + cellPadding;
                }
                else
                {
                    // The last fixed-width cell takes the space that is left up to the clip
                    // rectangle's right edge.
                    if (cells[cells.Count - 1] == cell)
                        cell.Width = e.ClipRectangle.Right - x;
                    // A fixed-width cell gets the padding inside its own rectangle, and the
                    // advance below adds the same padding after its Width.
                    Rectangle rec = new Rectangle(x, y, cell.Width + cellPadding, height);
                    cell.Draw(new PaintEventArgs(e.Graphics, rec));
                    x += cell.Width + cellPadding;
                }
            }
        }
        public void PerformClick()
        {

        }
    }
}
