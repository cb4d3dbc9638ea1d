using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using IXTADOR.Basics;
using IXTADOR.Core;
using IXTADOR.Interface.PPC;
using IXTADOR.Server;
using Xunit;

namespace IXTADOR.Tests
{
	[CollectionDefinition("Program")]
	public class ProgramCollection : ICollectionFixture<ProgramRun>
	{
	}

	/// <summary>
	/// The program as mwForm starts it, on its own UI thread under Xvfb, as a new user, against the
	/// payment server stand-in. Message boxes are answered with Reply and their texts kept.
	/// </summary>
	public class ProgramRun : IDisposable
	{
		public readonly PaymentServer Server = new PaymentServer(100m);
		public readonly StringWriter Sms = new StringWriter();
		public readonly List<string> Messages = new List<string>();
		public DialogResult Reply = DialogResult.OK;
		public mwForm Form;
		public Type FirstScreen;
		static int phones;

		public ProgramRun()
		{
			Server.Out = TextWriter.Synchronized(Sms);
			Server.Start(0);
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Server.Port);
			foreach (string file in Directory.GetFiles(Global.AppSettingsPath))
				if (!file.EndsWith("Jokes.xml"))
					File.Delete(file);
			Global.User.State = User.Status.NotRegister;
			Global.User.Login = Global.User.Password = "";

			ManualResetEvent ready = new ManualResetEvent(false);
			Thread ui = new Thread(delegate()
			{
				Form = new mwForm();
				Form.Load += delegate
				{
					FirstScreen = ScreenManager.CurrentScreen.GetType();
					ready.Set();
				};
				System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer();
				closer.Interval = 50;
				closer.Tick += delegate
				{
					foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
					{
						FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
						lock (Messages)
							Messages.Add(text != null ? (string)text.GetValue(f) : f.Text);
						f.DialogResult = Reply;
					}
				};
				closer.Start();
				Application.Run(Form);
			});
			ui.SetApartmentState(ApartmentState.STA);
			ui.IsBackground = true;
			ui.Start();
			Assert.True(ready.WaitOne(60000), "the program did not start");
		}

		public void Do(Action action)
		{
			Form.Invoke(action);
		}

		public T Do<T>(Func<T> func)
		{
			return (T)Form.Invoke(func);
		}

		public IScreenable Current
		{
			get { return Do(() => ScreenManager.CurrentScreen); }
		}

		/// <summary>The balance item of the current screen's menu, as the main screen shows it</summary>
		public string BalanceShown
		{
			get { return Do(() => ScreenManager.CurrentScreen.Menu.MenuItems[2].Text); }
		}

		public string LastMessage
		{
			get { lock (Messages) return Messages.Count == 0 ? null : Messages[Messages.Count - 1]; }
		}

		/// <summary>Calls a method of the program's object, private ones too, on the UI thread</summary>
		public object Call(object target, string method, params object[] args)
		{
			MethodInfo m = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
				.First(x => x.Name == method && x.GetParameters().Length == args.Length);
			return Do(() => m.Invoke(target, args));
		}

		/// <summary>Raises a control's Click as a tap does</summary>
		public void Press(Control control)
		{
			Call(control, "OnClick", EventArgs.Empty);
		}

		/// <summary>Taps a control at the height y, as a stylus does</summary>
		public void Tap(Control control, int y)
		{
			MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, 10, y, 0);
			Call(control, "OnMouseDown", e);
			Call(control, "OnMouseUp", e);
		}

		public static T Get<T>(object target, string field)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
				if (f != null)
					return (T)f.GetValue(target);
			}
			throw new MissingFieldException(target.GetType().Name, field);
		}

		/// <summary>Clicks the item of the current screen's menu (or its submenus) with the text</summary>
		public void Menu(string text)
		{
			Do(delegate
			{
				MenuItem item = Items(ScreenManager.CurrentScreen.Menu.MenuItems).First(i => i.Text.StartsWith(text));
				item.PerformClick();
			});
		}

		static IEnumerable<MenuItem> Items(Menu.MenuItemCollection items)
		{
			foreach (MenuItem i in items)
			{
				yield return i;
				foreach (MenuItem sub in Items(i.MenuItems))
					yield return sub;
			}
		}

		public string NewPhone()
		{
			return "905" + (1000000 + Interlocked.Increment(ref phones));
		}

		public string PasswordSentTo(string phone)
		{
			return Regex.Match(Sms.ToString(), "SMS to " + phone + ": password (\\d+)").Groups[1].Value;
		}

		/// <summary>
		/// Signs a new number up as a new user does: LoginScreen, the password from the SMS in
		/// InputPasswordScreen, then the main screen, which signs in. Returns {login, password}.
		/// </summary>
		public string[] SignUp()
		{
			string phone = NewPhone();
			Do(() => Global.User.State = User.Status.NotRegister);
			LoginScreen login = Do(() => new LoginScreen());
			Do(() => ScreenManager.GoForward(login));
			Do(() => Get<MaskedEdit>(login, "mskLogin").Value = phone);
			Call(login, "OnOK", null, EventArgs.Empty);
			InputPasswordScreen input = Assert.IsType<InputPasswordScreen>(Current);
			string password = PasswordSentTo(phone);
			Do(() => Get<MaskedEdit>(input, "mskPassword").Value = password);
			Call(input, "OnOK", null, EventArgs.Empty);
			Assert.IsType<MainScreen>(Current);
			return new[] { phone, password };
		}

		public void Dispose()
		{
			try
			{
				Do(() => Form.Close());
			}
			catch
			{
			}
			Server.Stop();
		}
	}
}
