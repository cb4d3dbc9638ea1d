/*
 * Base class for owner-drawn scrolling lists. It keeps items in an ArrayList, tracks the selected
 * and top indices, and paints rows through an offscreen bitmap. For each row it calls the virtual
 * OnDrawItem, so subclasses or DrawItem handlers do the drawing. The scroll bar's Value is the top
 * row: its ValueChanged handler calls Refresh, and OnPaint copies Value into topIndex before
 * drawing DrawCount rows. RefreshItems or OnResize must have created the offscreen bitmap and its
 * Graphics before OnPaint runs. Selection changes repaint only the old and new rows, directly on
 * screen.
 */
using System;

using System.Drawing;
using System.Windows.Forms;
using OpenNETCF.Windows.Forms;
using System.Collections;

namespace IXTADOR.Interface.PPC
{
	public abstract class OwnerDrawnList : Control
	{
		#region Events

		/// <summary>
		/// Событие, наступающее для прорисовки элемента
		/// </summary>
		public event DrawItemEventHandler DrawItem;

		/// <summary>
		/// Событие происходит при смене выбранного элемента
		/// </summary>
		public event EventHandler SelectedIndexChanged;
		#endregion
		#region Private fields

		/// <summary>
		/// Ширина прокрутки
		/// </summary>
		private int SCROLL_WIDTH;
		/// <summary>
		/// Буфер
		/// </summary>
		private Bitmap m_bmpOffscreen;
		/// <summary>
		/// Индекс верхнего элемента
		/// </summary>
		private int topIndex;		
		/// <summary>
		/// Высота элемента
		/// </summary>
		private int itemHeight = 12;        
		/// <summary>
		/// Индекс выбранного элемента
		/// </summary>
		private int selectedIndex = -1;
		/// <summary>
		/// Ширина элемента
		/// </summary>
		private int itemWidth;
		/// <summary>
		/// Должна ли отображаться прокрутка
		/// </summary>
		private bool showScrollbar;   
		/// <summary>
		/// Вертикальный скролбар
		/// </summary>
		private VScrollBar vScroll;
		/// <summary>
		/// Должна ли рисоваться рамка вокруг выбранного элемеетна
		/// </summary>
		private bool isDrawBorder;
		       
		/// <summary>
        /// Фоновый рисунок списка
        /// </summary>
        private Image backgroundImage;

		/// <summary>
		/// Height that RefreshItems restores when no scroll bar is shown. It is updated whenever
		/// Height is set through this class.
		/// </summary>
		private int origHeight;
		private System.Collections.IList listItems;
		
		/// <summary>
		/// Индекс предыдущего элемента
		/// </summary>
		private int prevSelection;

		/// <summary>
		/// Set by BeginUpdate and cleared by EndUpdate. While it is set, OnPaint and RefreshItems
		/// return at once.
		/// </summary>
		private bool bStopDrawing;
		
		/// <summary>
		/// Graphics over m_bmpOffscreen. It is recreated together with the bitmap whenever the size
		/// or scroll mode changes.
		/// </summary>
		private Graphics gxOff;
		#endregion	
				
		#region Constructors
		public OwnerDrawnList()
		{
			listItems = new ArrayList();

			vScroll = new VScrollBar();
			vScroll.Hide();
			vScroll.ValueChanged += new EventHandler(vScroll_ValueChanged);
			vScroll.Value = 0;
			Controls.Add(vScroll);

            // The scroll bar width comes from the system metric. itemWidth and origHeight capture
            // the size at construction time.
            SCROLL_WIDTH = SystemInformationEx.VerticalScrollBarWidth;
            // default to full width
            itemWidth = Width;
            origHeight = Height;
		}
		#endregion

		#region Public properties
        /// <summary>
        /// Показана ли крутилка
        /// </summary>
		public bool ShowScrollbar
		{
			get {  return showScrollbar; }
			set 
			{  
				if (showScrollbar != value)
				{
					showScrollbar = value;
					vScroll.Visible = showScrollbar;
					// Toggling the scroll bar reruns the resize layout, so the buffer and scroll
					// range match the new mode.
					OnResize(null);
				}
			
			}
		}
        /// <summary>
        /// Обводить выбранный элемент рамкой
        /// </summary>
        public bool IsDrawBorder
        {
            get { return isDrawBorder; }
            set
            {
                if (isDrawBorder != value)
                {
                    isDrawBorder = value;
                    Invalidate();
                }
            }
        }
		/// <summary>
		/// Индекс верхнего отображаемого элемента
		/// </summary>
		public int TopIndex
		{
			get { return topIndex; }	
			set 
			{
				// OnPaint overwrites topIndex from the scroll bar value, or with 0, on every
				// paint, so a value set here lasts only until the next paint.
				topIndex = value;
				Invalidate();
			}
		}

		public virtual System.Collections.IList BaseItems
		{
			get {  return listItems; }
		}

		/// <summary>
		/// Высота элемента в пикселях
		/// </summary>
		public virtual int ItemHeight
		{
			get { return itemHeight; }
			set {  itemHeight = value; }
		}        
		
		/// <summary>
		/// Selected item index
		/// </summary>
		public int SelectedIndex
		{
			get { return selectedIndex;  }	
			set 
			{
				// Only a real change repaints the old and new rows and raises
				// SelectedIndexChanged. Focus is taken in either case.
				if (selectedIndex != value)
				{
					prevSelection = selectedIndex;
					selectedIndex = value;
					using (Graphics graphics = this.CreateGraphics())
					{
						if (prevSelection != -1)
							PaintItem(graphics, prevSelection);

						PaintItem(graphics, selectedIndex);

						DrawBorder(graphics);
					}

					OnSelectedIndexChanged(EventArgs.Empty);
				}
				if (!Focused) Focus();				
			}
		}

        public Image BackgroundImage
        {
            get { return backgroundImage; }
            set 
            { 
                backgroundImage = value;
                Invalidate();
            }
        }
		/// <summary>
		/// Hides Control.Height so that every assignment also records origHeight for RefreshItems.
		/// </summary>
		public new int Height
		{
			get {  return base.Height;}
			set
			{
				base.Height = value;
				origHeight = value;
				Invalidate();
			}
		}
		#endregion

		#region Scrolling
		/// <summary>
		/// Устанавливает указанный элемент видимым
		/// </summary>
		/// <param name="index"></param>
		public void EnsureVisible(int index)
		{
			// Scrolls as little as possible: an index above the view becomes the top row, and one
			// below it becomes the bottom row. For example, with Value 5 and 4 rows shown, index
			// 10 sets Value to 10 - 4 + 1 = 7, which shows rows 7 to 10.
			if (index < vScroll.Value)
			{
				vScroll.Value = index;
				return;
			}

			if (index >= (vScroll.Value + DrawCount))
			{
				vScroll.Value = index - DrawCount + 1;
			}
		}
		
		/// <summary>
		/// Uses the same test as EnsureVisible but does not scroll. Returns true when the index
		/// lies outside rows Value to Value + DrawCount - 1.
		/// </summary>
		private bool ScrollIsNeeded(int index)
		{
			bool bScroll = false;
			if (index < vScroll.Value)
			{
				bScroll = true; 
			}
			else if (index >= (vScroll.Value + DrawCount))
			{
				bScroll = true;				
			}

			return bScroll;
		}
		#endregion

		#region Virtual overrides
		protected virtual void OnSelectedIndexChanged(EventArgs e)
		{
			if (SelectedIndexChanged != null)
				SelectedIndexChanged(this, e);
		}

		protected virtual void OnDrawItem(object sender, DrawItemEventArgs e)
		{
			if (DrawItem != null)
				DrawItem(sender, e);
		}
		#endregion

		public void RefreshItems()
		{			
			if (bStopDrawing)
				return;

			if (Width == 0 || Height == 0)
				return;
			
			if (!showScrollbar)
			{				
				vScroll.Visible = false;
				Height = origHeight;

				if (m_bmpOffscreen != null)
					m_bmpOffscreen.Dispose();
				m_bmpOffscreen = new Bitmap(Width, Height);

				if (gxOff != null)
					gxOff.Dispose();
				
				gxOff = Graphics.FromImage(m_bmpOffscreen);
			}
			else
			{				
				// n is the number of whole rows that fit. For example, 200 pixels of 26-pixel rows
				// gives 7. The bar is shown only when there are more items than that, and a page
				// scroll moves n rows.
				int n = Height / ItemHeight;
				vScroll.Bounds = new Rectangle(Width - SCROLL_WIDTH, 0, SCROLL_WIDTH, Height);

				if (BaseItems.Count > n)
				{									
					vScroll.Visible = true;
					vScroll.LargeChange = n;					
				}
				else
				{
					vScroll.Visible = false;
					vScroll.LargeChange = BaseItems.Count;
				}

				// Maximum is the last item index. Together with DrawCount it limits the range of
				// top rows.
				vScroll.Maximum = BaseItems.Count - 1; // Max - 1 and minimum can be 0
			}

			Invalidate();
		}
				
		protected override void OnGotFocus(EventArgs e)
		{
			vScroll.Invalidate();		
			base.OnGotFocus (e);
		}

		protected override void OnResize(EventArgs e)
		{
			if (Width == 0 || Height == 0)
				return;

			// Without a scroll bar the buffer covers the whole control. In the scrolling branch
			// both cases rebuild the buffer the same way and differ only in scroll bar visibility
			// and page size.
			if (!showScrollbar)
			{
				vScroll.Visible = false;

				m_bmpOffscreen = new Bitmap(Width, Height);

				if (gxOff != null)
					gxOff.Dispose();
				
				gxOff = Graphics.FromImage(m_bmpOffscreen);
			}
			else
			{							
				int n = Height / ItemHeight;
				vScroll.Bounds = new Rectangle(Width - SCROLL_WIDTH, 0, SCROLL_WIDTH, Height);

				if (BaseItems.Count > n)
				{					
					vScroll.Visible = true;
					vScroll.LargeChange = n;
					
					if (m_bmpOffscreen != null)
						m_bmpOffscreen.Dispose();
					
					m_bmpOffscreen = new Bitmap(Width, Height);

					if (gxOff != null)
						gxOff.Dispose();
					
					gxOff = Graphics.FromImage(m_bmpOffscreen);
				}
				else
				{
					vScroll.Visible = false;
					vScroll.LargeChange = BaseItems.Count;
					
					if (m_bmpOffscreen != null)
						m_bmpOffscreen.Dispose();
					
					m_bmpOffscreen = new Bitmap(Width, Height);

					if (gxOff != null)
						gxOff.Dispose();
					
					gxOff = Graphics.FromImage(m_bmpOffscreen);
				}

				vScroll.Maximum = BaseItems.Count - 1; // Max - 1 and minimum can be 0
			}

			Invalidate();			
		}

		/// <summary>
		/// Left empty so the background is not erased here. OnPaint fills the background in the
		/// offscreen buffer instead.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{			
		}

		#region Mouse & keys events
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown (e);

			if (BaseItems.Count == 0)
				return;
			
			prevSelection = selectedIndex;
			// The tapped row comes from the Y position. For example, topIndex 3, Y 60 and 26-pixel
			// rows give 3 + 60 / 26 = 5. PaintItem skips drawing an index past the last item.
			selectedIndex = topIndex + e.Y / ItemHeight;
			
			using (Graphics graphics = this.CreateGraphics())
			{
				if (prevSelection != -1)
					PaintItem(graphics, prevSelection);

				PaintItem(graphics, selectedIndex);

				DrawBorder(graphics);
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);

			if (!ClientRectangle.Contains(e.X, e.Y))
				return;

			// The change event is raised on release, not on press, and only for a tap that ends
			// inside the control.
			if (prevSelection != selectedIndex)
				OnSelectedIndexChanged(EventArgs.Empty);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Down:
					// If the next row is off screen, the field is changed directly and the view is
					// scrolled, which repaints through the scroll handler. Otherwise the property
					// setter repaints just two rows and raises the event itself.
					if (SelectedIndex < BaseItems.Count - 1)
					{
						if (ScrollIsNeeded(selectedIndex + 1))
						{
							selectedIndex++;
							EnsureVisible(selectedIndex);
							OnSelectedIndexChanged(EventArgs.Empty);
						}
						else
							SelectedIndex += 1;												
					}
					break;

				case Keys.Up:
					// vScroll.Minimum serves as the lowest selectable index.
					if (SelectedIndex > vScroll.Minimum)
					{
						if (ScrollIsNeeded(selectedIndex - 1))
						{
							selectedIndex--;
							EnsureVisible(selectedIndex);
							OnSelectedIndexChanged(EventArgs.Empty);
						}
						else
							SelectedIndex -= 1;						
					}
					break;

				case Keys.Next:
					// Page Down moves by the number of rows currently drawn, clamped to the last
					// item.
					SelectedIndex = Math.Min(BaseItems.Count - 1, SelectedIndex + DrawCount);
					EnsureVisible(SelectedIndex);
					break;

				case Keys.Prior:
					SelectedIndex = Math.Max(vScroll.Minimum, SelectedIndex - DrawCount);
					EnsureVisible(SelectedIndex);
					break;

				case Keys.Home:
					SelectedIndex = 0;
					EnsureVisible(SelectedIndex);
					break;

				case Keys.End:
					SelectedIndex = BaseItems.Count - 1;
					EnsureVisible(SelectedIndex);
					break;
			}
			base.OnKeyDown (e);		
		}
		#endregion

		#region Drawing
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			if (bStopDrawing)
				return;

			// Every paint rebuilds the whole buffer: background colour, the optional image at x =
			// 1, the visible rows, then the border. The buffer is then copied to the screen in one
			// call.
			SolidBrush backgroundBrush = new SolidBrush(BackColor);
			gxOff.FillRectangle(backgroundBrush, 0, 0, Width, Height);
			backgroundBrush.Dispose();

            if (backgroundImage != null)
            {
                gxOff.DrawImage(backgroundImage, 1, 0);
            }

			int len = 0;
			if (showScrollbar)
			{
				// A scroll value of -1 is treated as top row 0.
				if (vScroll.Value == -1)
					topIndex = 0;
				else
					topIndex = vScroll.Value;
			}
			else
			{
				topIndex = 0;
			}
			
			// With a scroll bar, only DrawCount rows from topIndex are drawn. Without one, every
			// item is drawn, and rows below the height fall outside the buffer.
			if (showScrollbar)
				len = DrawCount;
			else
				len = BaseItems.Count;						

			// Rows stop short of the scroll bar only while the bar is visible.
			if (vScroll.Visible)	
				itemWidth = Width - vScroll.Width;	
			else			
				itemWidth = Width;			
			
			for (int i = topIndex; i < len + topIndex; i++)
			{
				PaintItem(gxOff, i);
			}
			
			DrawBorder(gxOff);

			e.Graphics.DrawImage(m_bmpOffscreen, 0, 0);
			
			vScroll.Value = vScroll.Value;
		}		
		#endregion

		#region Private methods

		private void vScroll_ValueChanged(object sender, EventArgs e)
		{
			Refresh();
		}

		protected override void OnParentChanged(EventArgs e)
		{
			
		}
		
		#region Обработчики событий

		/// <summary>
		/// Repaints the old and new rows like the SelectedIndex setter, but raises no
		/// SelectedIndexChanged and repaints even when the index is unchanged.
		/// </summary>
		private void ChangeSelection(int index)
		{
			if (BaseItems.Count == 0)
				return;
			
			prevSelection = selectedIndex;
			selectedIndex = index;

			using (Graphics graphics = CreateGraphics())
			{
				if (prevSelection != -1)
					PaintItem(graphics, prevSelection);

				PaintItem(graphics, selectedIndex);

				DrawBorder(graphics);
			}

			if (!Focused) Focus();
		}
		#endregion

		#region Рабочие методы

		private void DrawBorder(Graphics gr)
		{
			if (!isDrawBorder)
				return;
			
			Rectangle clientRect = this.ClientRectangle;
			// Shrinks the rectangle by one pixel so the right and bottom lines of DrawRectangle
			// land inside the control.
			clientRect.Height -= 1;
			clientRect.Width -= 1;
			gr.DrawRectangle(new Pen(Color.Black), clientRect);
		}
		
		private void PaintItem(Graphics graphics, int Index)
		{
			if (BaseItems.Count - 1 < Index)
				return;

			// Row position is relative to the top row. For example, index 9 with topIndex 7 and
			// 26-pixel rows starts at y = 52. Rows above topIndex get a negative Y.
			Rectangle itemRect = new Rectangle(0, (Index - topIndex) * itemHeight, itemWidth, itemHeight);

			DrawItemState itemState;

			if (Index == selectedIndex)
				itemState = DrawItemState.Selected;
			else
				itemState = DrawItemState.None;

			DrawItemEventArgs e = new DrawItemEventArgs(graphics,
				Font, itemRect, Index, itemState);

			OnDrawItem(this, e);
		}
		#endregion

		internal int DrawCount
		{
			get 
			{ 
				// The row count is a full page, or fewer near the end. For example, with Maximum 9
				// (10 items), LargeChange 4 and Value 8, 8 + 4 > 9, so 9 - 8 + 1 = 2 rows are
				// drawn.
				if ((vScroll.Value + vScroll.LargeChange)  > vScroll.Maximum)
					return vScroll.Maximum - vScroll.Value + 1;
				else
					return vScroll.LargeChange;
			}
		}

		#endregion

		public void BeginUpdate()
		{
			bStopDrawing = true;
		}

		public void EndUpdate()
		{
			// The flag must be cleared first, because RefreshItems returns early while it is set.
			bStopDrawing = false;

			RefreshItems();
		}
	}
}
