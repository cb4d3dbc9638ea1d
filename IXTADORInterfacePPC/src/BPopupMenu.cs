/*
 * Owner-drawn popup list of BMenuItem entries. Show places it, clears the selection and takes
 * mouse capture and focus. A mouse release, or Return on a selected row, closes it and raises that
 * item's Click. Each row gets a gradient chosen by its selection state, and then the item draws
 * its own image and text. A resize recomputes the size from the item count and the widest text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace IXTADOR.Interface.PPC
{
	public class BPopupMenu : OwnerDrawnList
	{
		public BPopupMenu()
		{
			IsDrawBorder = true;
			using(Graphics gr = this.CreateGraphics())
			{
				// Row height is the font's text height plus 18 pixels; for example, a 13-pixel
				// line gives 31.
				this.ItemHeight = (int) gr.MeasureString("A",VisualStyle.PlainTextFont).Height + 18;
			}
		}

		public virtual void Add(BMenuItem mi)
		{
			this.BaseItems.Add(mi);
		}

		public virtual void Remove(BMenuItem mi)
		{
			this.BaseItems.Remove(mi);
		}

		public void Show(Point pt)
		{
			this.Location = pt;
			this.SelectedIndex = -1;
			this.Visible = true;
			this.BringToFront();
			// With capture set, mouse events reach the menu even when the pointer is outside it,
			// so a release anywhere still reaches OnMouseUp and closes the menu.
			this.Capture = true;
			this.Focus();
		}

		public void Close()
		{
			this.Hide();
			this.Visible = false;
			this.Capture = false;
			if(Parent!=null)
				Parent.Focus();
		}

		protected override void OnDrawItem(object sender, DrawItemEventArgs e)
		{
			BMenuItem mi = null;
			if(e.Index>-1 && e.Index<this.BaseItems.Count)
				mi = (BMenuItem) this.BaseItems[e.Index];
			else return;

			Rectangle r = e.Bounds;

			// Because this uses ==, the selected look applies only when Selected is the only state
			// flag set.
			if(e.State == DrawItemState.Selected)
			{
				e.DrawGradientBackground(VisualStyle.BPopupMenuItemSelectedColor1,VisualStyle.BPopupMenuItemSelectedColor2);
				e.DrawFocusRectangle();
			}
			else
			{
				e.DrawGradientBackground(VisualStyle.BPopupMenuItemColor1,VisualStyle.BPopupMenuItemColor2);
			}
			mi.Draw(new PaintEventArgs(e.Graphics,r));
			base.OnDrawItem(sender,e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			Close();
			base.OnMouseUp(e);
			// Close runs first, so the menu is hidden before the item's handler runs. An index of
			// -1 means nothing was chosen, and no Click fires.
			if(this.SelectedIndex < BaseItems.Count && this.SelectedIndex != -1)
				(BaseItems[this.SelectedIndex] as BMenuItem).PerformClick();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if(!ClientRectangle.Contains(e.X,e.Y)) return;
			base.OnMouseDown(e);
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
			if(e.KeyCode == Keys.Return &&
				this.SelectedIndex < BaseItems.Count && this.SelectedIndex != -1)
			{
				Close();
				(BaseItems[this.SelectedIndex] as BMenuItem).PerformClick();
			}
			else if(e.KeyCode == Keys.Left || e.KeyCode == Keys.Right)
				Close();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// For example, 4 items of 31 pixels give a height of 124. The width starts at 120 and
			// grows to the widest measured text plus 10.
			Height = ItemHeight * BaseItems.Count;
			int newWidth = 120;
			using(Graphics gr = this.CreateGraphics())
			{
				for(int i=0;i<BaseItems.Count;i++)
				{
					BMenuItem mi = (BMenuItem) BaseItems[i];
					int w = (int)gr.MeasureString(mi.Text,VisualStyle.PlainTextFont).Width + 10;
					newWidth = ( w > newWidth)?w:newWidth;
				}
			}
			Width = newWidth;
		}
	}
}
