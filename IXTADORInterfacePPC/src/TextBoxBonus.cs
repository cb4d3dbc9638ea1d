/*
 * Text box with clipboard support that also raises its own MouseUp event, fed by a hook on the
 * native left-button-up message. The hook handler releases mouse capture and turns the message's
 * lParam into a client point. It raises MouseUp only when that point lies inside the control.
 */
using System;
using System.Windows.Forms;
using System.Windows;
using System.Drawing;

namespace IXTADOR.Interface.PPC {
	/// <summary>
	/// Add text box with clipboard support; and mouse capturing, selecting, and calling cursor movinng
	/// </summary>
	public class TextBoxBonus : TextBoxClipboard {
		private Point lastCursorCoordinates;
		
		public TextBoxBonus() : base() {
			WndProcHooker.HookWndProc(this, new WndProcHooker.WndProcCallback(this.WM_LButtonUp_Handler), Win32.WM_LBUTTONUP);
		}
		
	// Mouse Events
		protected virtual void OnMouseUp(MouseEventArgs meh) {
			if(this.MouseUp!=null)
				this.MouseUp.Invoke(this,meh);
		}

		public event MouseEventHandler MouseUp;
		
		private int WM_LButtonDown_Handler(IntPtr hwnd, uint msg, uint wParam, int lParam, ref bool handled) {
			this.Capture=true;
			this.Focus();
			lastCursorCoordinates=Win32.LParamToPoint(lParam);
			this.OnMouseDown(new MouseEventArgs(MouseButtons.Left,1,lastCursorCoordinates.X, lastCursorCoordinates.Y,0));
			handled = true;
			return 0;
		}

		private int WM_LButtonUp_Handler(IntPtr hwnd, uint msg, uint wParam, int lParam, ref bool handled) {
			this.Capture=false;
			lastCursorCoordinates=Win32.LParamToPoint(lParam);
			// A release outside the client area still ends the capture but raises no MouseUp.
			if(this.ClientRectangle.Contains(lastCursorCoordinates))
				this.OnMouseUp(new MouseEventArgs(MouseButtons.Left,1,lastCursorCoordinates.X, lastCursorCoordinates.Y,0));
			// Unlike the button-down handler, handled stays false here, so the message is not
			// marked as consumed.
			handled = false;
			return -1;
		}

	}
}
