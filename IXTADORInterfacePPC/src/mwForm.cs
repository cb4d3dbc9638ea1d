/*
 * Main form and entry point. Main runs the form and logs any exception that escapes the message
 * loop as fatal. On Load the form loads settings and plugins, hands itself to ScreenManager,
 * subscribes to HTTP protocol results and opens the main screen for registered users or the login
 * screen for anyone else. Settings are saved again when the form closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using IXTADOR.Core;
using IXTADOR.Interface;
using IXTADOR.Interface.PPC;
using IXTADOR.Net;
using IXTADOR.Basics;

namespace IXTADOR.Interface.PPC
{
	public class mwForm : Form
	{
		private static void Main()
		{
			try{
				Application.Run(new mwForm());
			}
			catch(Exception ex){
				Global.Log(null, ex, "[FATAL]");
			}
		}
		
		public mwForm()
		{
			InitializeComponent();
		}
		
		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.AutoScaleMode = AutoScaleMode.Inherit;
			this.ClientSize = new Size(240, 294);
			this.ForeColor = Color.OldLace;
			this.MaximizeBox = false;
			this.Name = "QIWI";
			this.Text = "QIWI";
			this.Load += new EventHandler(this.mwForm_Load);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.mwForm_Closing);
			this.ResumeLayout(false);
		}
		
		private void mwForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try{
				// A failed save is swallowed so that closing is not blocked.
				Global.SaveSettings();
			}catch{}
		}
		
		private void mwForm_Load(object sender, EventArgs e)
		{
			Global.LoadSettings();
			Global.Plugins.LoadPlugins();
			// ScreenManager.Init has to run before the first GoForward below.
			ScreenManager.Init(this);
			
			HTTPConnection.ProtocolListener +=
				new ProtocolHandler(HTTPConnection_ProtocolListener);
			
			WindowState = FormWindowState.Normal;
			Show();
			
			ScreenManager.GoForward(FirstScreen);
		}
		
		private IScreenable FirstScreen
		{
			get{
				User.Status status = Global.User.State;
				// Only the Registred status gets the shared main screen; any other status gets a
				// new LoginScreen.
				if(status == User.Status.Registred)
					return MainScreen.Instance;
				
				return new LoginScreen();
			}
		}
		
		private void HTTPConnection_ProtocolListener(object sender, ProtocolResultEventArgs args)
		{
			// A result code of 150 from any HTTP exchange is marked as handled and opens a
			// ReminderView.
			if(args.ResultCode == 150)
			{
				args.Handled = true;
				ScreenManager.GoForward(new ReminderView());
			}
		}
	}
}
