/*
 * Keeps a stack of screens shown in one form. GoForward pushes a screen and adds its control, and
 * the GoBack variants and GoHome pop screens and remove their controls. Show applies the top
 * screen's menu and input-panel handling. Init must run first, because it sets the form, bounds,
 * lock object and input panel that the other members use. Cancelable Begin events run before each
 * move and After events after it, while form resizes and input-panel changes resize the screen
 * controls.
 */
using System;
using System.Collections;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using IXTADOR.Basics;
using IXTADOR.Core;
using Microsoft.WindowsCE.Forms;

namespace IXTADOR.Interface.PPC{
	public class ScreenManager{
		/// <summary>
		/// The top of the stack is the visible screen, and the bottom one is the screen GoHome
		/// returns to.
		/// </summary>
		private static Stack screens = new Stack();
		/// <summary>
		/// Captured when the class is first used, and passed as the sender of BeginGoBack from
		/// GoBack and GoHome.
		/// </summary>
		private static Thread thread = Thread.CurrentThread;
		/// <summary>
		/// Used by Show for screens that do not implement ISipScreenable.
		/// </summary>
		private const bool DefaultHandleSip = true;

        #region Events
        public static event System.ComponentModel.CancelEventHandler BeginGoForward;

		public static event EventHandler AfterGoForward;

		public static event System.ComponentModel.CancelEventHandler BeginGoBack;

		public static event EventHandler AfterGoBack;
        #endregion

        #region Routines
        public static void Init(Form mainForm) {
            form = mainForm;
            form.Resize += new EventHandler(OnFormResize);
            // Client area at startup; OnFormResize keeps it current.
            screenBounds = form.ClientRectangle;
            lockObj = new Object();
            sip = new InputPanel();
        }
        public static void GoForward(IScreenable screen) {
            if (screen == null)
                return;

            form.SuspendLayout();
            // Kept hidden until its bounds are set below.
            screen.Control.Visible = false;
            if (BeginGoForward != null) {
                CancelEventArgs arg = new CancelEventArgs();
                arg.Cancel = false;
                // The sender is the screen about to be shown. Setting Cancel resumes layout and
                // leaves the stack unchanged.
                BeginGoForward(screen, arg);
                if (arg.Cancel) {
                    form.ResumeLayout();
                    return;
                }
            }
            // A screen already in the stack is not pushed or added again. Show only resizes it and
            // brings it to the front, and the screens above it stay in place.
            if (!screens.Contains(screen)) {
                screens.Push(screen);
                form.Controls.Add(screen.Control);
            }

            sip.Enabled = false;

            screen.Control.Bounds = ScreenBounds;
            screen.Control.Visible = true;

            form.ResumeLayout(true);

            Show(screen);

            if (screen is IAScreenable)
                (screen as IAScreenable).OnShow();

            if (AfterGoForward != null)
                AfterGoForward(screen, EventArgs.Empty);
        }

		public static void MoveForward(IScreenable screen){
			// Requires a non-empty stack, since Stack.Pop throws InvalidOperationException when
			// empty. The popped screen is replaced, so going back from the new screen skips it.
			IScreenable sc = (IScreenable) screens.Pop();
			form.Controls.Remove(sc.Control);
			GoForward(screen);
			// A cancelled transition puts the replaced screen back on top
			if (!screens.Contains(screen)) {
				screens.Push(sc);
				form.Controls.Add(sc.Control);
				Show(sc);
			}
		}

		private static void Show(IScreenable screen){
			Control c = screen.Control;
			form.SuspendLayout();
			c.SuspendLayout();
			form.Menu = screen.Menu;
			// Setting HandleSip subscribes or unsubscribes the input-panel resize handler for this
			// screen.
			HandleSip = (screen is ISipScreenable) ? (screen as ISipScreenable).HandleSip : ScreenManager.DefaultHandleSip;
			c.BringToFront();
			c.Focus();
			// Releases any mouse capture left from the previous screen and resets a wait cursor.
			c.Capture = false;
			Cursor.Current = Cursors.Default;
			c.ResumeLayout();
			form.ResumeLayout();
		}

		public static void GoBack(){
			if (BeginGoBack != null){
				CancelEventArgs arg = new CancelEventArgs();
				arg.Cancel = false;
				BeginGoBack(thread, arg);
				if (arg.Cancel)
					return;
			}

			// With one screen left, going back closes the form. That screen stays on the stack,
			// because the pop below needs more than one.
			if (Count == 1){
				form.Close();
			}
			if (sip != null && sip.Enabled)
				sip.Enabled = false;

			if (screens.Count > 1){
				IScreenable sc = (IScreenable)screens.Pop();
				form.Controls.Remove(sc.Control);
				if (screens.Count != 0)
					Show((IScreenable)screens.Peek());
			}
			if (AfterGoBack != null)
				AfterGoBack(null, EventArgs.Empty);
		}

		public static void GoBack(IScreenable screen){
			if (BeginGoBack != null) {
				CancelEventArgs arg = new CancelEventArgs();
				arg.Cancel = false;
				BeginGoBack(null, arg);
				if (arg.Cancel)
					return;
			}

			if (screen == null)
				return;
			if (!screens.Contains(screen))
				return;

			if (sip != null && sip.Enabled)
				sip.Enabled = false;

			// Pops every screen above the given one, which stays and becomes current. Example:
			// with stack A, B, C, D and B given, D and C are popped.
			while (screens.Peek() != screen){
				IScreenable sc = (IScreenable)screens.Pop();
				form.Controls.Remove(sc.Control);
			}
			Show((IScreenable)screens.Peek());
			if (AfterGoBack != null)
				AfterGoBack(null, EventArgs.Empty);
		}

		public static void GoHome(){
			if (BeginGoBack != null) {
				CancelEventArgs arg = new CancelEventArgs();
				arg.Cancel = false;
				BeginGoBack(thread, arg);
				if (arg.Cancel)
					return;
			}
			if (sip != null && sip.Enabled)
				sip.Enabled = false;

			IScreenable sc = null;
			// Pops down to the bottom screen. The Peek below needs at least one screen on the
			// stack.
			while (screens.Count > 1){
				sc = (IScreenable) screens.Pop();
				form.Controls.Remove(sc.Control);
			}
			Show((IScreenable)screens.Peek());
			if (AfterGoBack != null)
				AfterGoBack(null, EventArgs.Empty);
		}
        #endregion
        #region Properties

        /// <summary>
        /// Null when the stack is empty.
        /// </summary>
        public static IScreenable CurrentScreen {
            get {
                IScreenable screen = null;
                if (screens.Count != 0)
                    screen = (IScreenable)screens.Peek();

                return screen;
            }
        }

        public static int Count {
            get { return screens.Count; }
        }

        public static void Clear() {
            form.SuspendLayout();
            // Removes every control on the form, not only those of stacked screens.
            form.Controls.Clear();
            screens.Clear();
            form.Menu = null;
            form.ResumeLayout();
        }

        public static void RefreshScreens() {
            // Hides the form, refreshes each control, then shows the form again and reapplies the
            // top screen. Any exception is swallowed, and finally resets the cursor.
            try {
                Cursor.Current = Cursors.WaitCursor;
                Cursor.Show();
                form.Visible = false;
                form.Menu = null;
                foreach (Control c in form.Controls)
                    c.Refresh();

                form.Visible = true;
                Show(CurrentScreen);
            } catch { }
            finally {
                Cursor.Current = Cursors.Default;
            }
        }

        public static void Destroy() {
            // Clears first while the form still exists, then disposes the form and the input
            // panel.
            ScreenManager.Clear();
            ScreenManager.MainForm.Dispose();
            ScreenManager.sip.Dispose();
        }

        private static Form form;
        private static Rectangle screenBounds;
        private static InputPanel sip;
        private static object lockObj;

        public static Form MainForm {
            get { return ScreenManager.form; }
        }

        public static Rectangle ScreenBounds {
            get { return ScreenManager.screenBounds; }
        }

        public static InputPanel InputPanel {
            get { return ScreenManager.sip; }
        }

        #region HandleSip
        private static bool handleSip = false;
        public static bool HandleSip {
            get {
                return handleSip;
            }
            set {
                // This check keeps the handler subscribed at most once. Removing through a new
                // delegate works because delegates for the same static method compare equal.
                if (handleSip != value) {
                    handleSip = value;
                    if (handleSip) {
                        sip.EnabledChanged += new EventHandler(sip_EnabledChanged);
                    }
                    else
                        sip.EnabledChanged -= new EventHandler(sip_EnabledChanged);
                }
            }
        }
        #endregion
        #endregion

        private static void sip_EnabledChanged(object sender, EventArgs e) {
            if (CurrentScreen == null)
                return;
            // Example: screen bounds 320 high and a panel 80 high give the current screen a height
            // of 240.
            int offset = (sip.Enabled) ? sip.Bounds.Height : 0;
            CurrentScreen.Control.Height = screenBounds.Height - offset;
            CurrentScreen.Control.Refresh(); // обновляем содержимое всего Control
        }
        private static void OnFormResize(object sender, EventArgs e) {
            ScreenManager.screenBounds = ScreenManager.form.ClientRectangle;
            // Landscape hides the input panel and gives every stacked screen the full client area.
            // Portrait resizes only the current screen, minus the panel height if the panel is
            // shown.
            if (ScreenManager.screenBounds.Width > ScreenManager.screenBounds.Height) {
                ScreenManager.sip.Enabled = false;

                foreach (IScreenable screen in screens) {
                    screen.Control.Bounds = ScreenManager.ScreenBounds;
                }
                return;
            }

            if (CurrentScreen == null)
                return;
            Rectangle r = ScreenManager.screenBounds;
            if (ScreenManager.sip.Enabled)
                r.Height -= ScreenManager.sip.Bounds.Height;
            CurrentScreen.Control.Bounds = r;
        }

		public static void RefreshForm(){
			ScreenManager.MainForm.BringToFront();
			ScreenManager.MainForm.Focus();
			ScreenManager.MainForm.Refresh();
			ScreenManager.MainForm.Show();
		}

        public static DialogResult ShowMessageBox(string text) {
            // Every overload shares one lock, so message boxes from different threads are shown
            // one at a time; finally releases it even if Show throws.
            Monitor.Enter(ScreenManager.lockObj);
            try {
                return MessageBox.Show(text);
            } finally {
                Monitor.Exit(ScreenManager.lockObj);
            }
        }

        public static DialogResult ShowMessageBox(string text, string caption) {
            Monitor.Enter(ScreenManager.lockObj);
            try {
                return MessageBox.Show(text, caption);
            } finally {
                Monitor.Exit(ScreenManager.lockObj);
            }
        }

        public static DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defbut) {
            Monitor.Enter(ScreenManager.lockObj);
            try {
                return MessageBox.Show(text, caption, buttons, icon, defbut);
            } finally {
                Monitor.Exit(ScreenManager.lockObj);
            }
        }

        public static DialogResult ShowMessageBox(DialogMessage dlgMsg) {
            Monitor.Enter(ScreenManager.lockObj);
            try {
                MessageBoxIcon icon;
                // A null or Empty message returns Ignore without showing anything.
                if (dlgMsg == null || dlgMsg == DialogMessage.Empty)
                    return DialogResult.Ignore;

                switch (dlgMsg.icon) {
                    case DialogMessage.IconType.Hand:
                        icon = MessageBoxIcon.Hand;
                        break;
                    case DialogMessage.IconType.Question:
                        icon = MessageBoxIcon.Question;
                        break;
                    case DialogMessage.IconType.Exclamation:
                        icon = MessageBoxIcon.Exclamation;
                        break;
                    case DialogMessage.IconType.Asterisk:
                        icon = MessageBoxIcon.Asterisk;
                        break;
                    // Unmapped icon types show no icon; the box always has a single OK button.
                    default:
                        icon = MessageBoxIcon.None;
                        break;
                }
                return MessageBox.Show(dlgMsg.text, dlgMsg.caption, MessageBoxButtons.OK, icon, MessageBoxDefaultButton.Button1);
            } finally {
                Monitor.Exit(ScreenManager.lockObj);
            }
        }
        #region Modalscreens
        public static void ShowModalWaitScreen(IProgressGenerator generator) {
            // Pushes a ModalProgressScreen for the generator; the uncancellable variant passes
            // false to its constructor.
            ScreenManager.GoForward(new ModalProgressScreen(generator));
        }
        public static void ShowModalWaitScreenUncancellable(IProgressGenerator generator) {
            ScreenManager.GoForward(new ModalProgressScreen(generator, false));
        }
        #endregion
    }
}
