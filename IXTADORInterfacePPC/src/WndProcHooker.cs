using System;
using System.Windows.Forms;

namespace IXTADOR.Interface.PPC
{
	/// <summary>
	/// Passes one window message of a control to a callback, through a NativeWindow on the
	/// control's handle (taken again whenever the handle is created).
	/// </summary>
	public static class WndProcHooker
	{
		public delegate int WndProcCallback(IntPtr hwnd, uint msg, uint wParam, int lParam, ref bool handled);

		public static void HookWndProc(Control ctl, WndProcCallback callback, uint msg)
		{
			Hook hook = new Hook(callback, msg);
			ctl.HandleCreated += delegate { hook.AssignHandle(ctl.Handle); };
			ctl.HandleDestroyed += delegate { hook.ReleaseHandle(); };
			if (ctl.IsHandleCreated)
				hook.AssignHandle(ctl.Handle);
		}

		private class Hook : NativeWindow
		{
			private readonly WndProcCallback callback;
			private readonly uint msg;

			public Hook(WndProcCallback callback, uint msg)
			{
				this.callback = callback;
				this.msg = msg;
			}

			protected override void WndProc(ref Message m)
			{
				if (m.Msg == msg)
				{
					bool handled = false;
					int result = callback(m.HWnd, (uint)m.Msg, (uint)m.WParam.ToInt64(), (int)m.LParam.ToInt64(), ref handled);
					if (handled)
					{
						m.Result = (IntPtr)result;
						return;
					}
				}
				base.WndProc(ref m);
			}
		}
	}
}
