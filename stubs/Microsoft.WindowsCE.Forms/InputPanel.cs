// Stand-in for Microsoft.WindowsCE.Forms.InputPanel, the soft keyboard (SIP) of a Pocket PC.
// A desktop types on its own keyboard, so nothing is drawn: the panel keeps its state and
// reports the place a soft keyboard takes at the bottom of the screen.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
	public class InputPanel : IDisposable
	{
		private const int KeyboardHeight = 80;
		private bool enabled;

		public event EventHandler EnabledChanged;

		public bool Enabled
		{
			get { return enabled; }
			set
			{
				if (enabled == value)
					return;
				enabled = value;
				if (EnabledChanged != null)
					EnabledChanged(this, EventArgs.Empty);
			}
		}

		public Rectangle Bounds
		{
			get
			{
				Rectangle wa = Screen.PrimaryScreen.WorkingArea;
				return new Rectangle(wa.Left, wa.Bottom - KeyboardHeight, wa.Width, KeyboardHeight);
			}
		}

		public void Dispose()
		{
			EnabledChanged = null;
		}
	}
}
