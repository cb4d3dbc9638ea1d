/*
 * Drives the settings, password reminder, update, info, plug-in and log features through the
 * shared ProgramRun. Screens are reached by calling their private handlers through Open, and
 * fields are filled through private MaskedEdit members. Message boxes are answered with run.Reply
 * and their texts read back from run.Messages. Tests that change Reply, ScreenManager's events or
 * the update settings undo it in finally blocks, because the same run and Global state serve later
 * tests. The plug-in and log tests work on files under Global.AppPath.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using IXTADOR.Core;
using IXTADOR.Interface.PPC;
using IXTADOR.Net;
using Microsoft.CSharp;
using Xunit;

namespace IXTADOR.Tests
{
	/// <summary>
	/// Settings (authorisation, updates), the password reminder, the info screens, plug-ins and the log
	/// </summary>
	[Collection("Program")]
	public class SettingsTests
	{
		readonly ProgramRun run;

		public SettingsTests(ProgramRun run)
		{
			this.run = run;
		}

		/// <summary>
		/// Calls the handler as an event would, with a null sender and empty args, then asserts
		/// that the screen it leads to is a T and returns it.
		/// </summary>
		T Open<T>(object screen, string handler)
		{
			run.Call(screen, handler, null, EventArgs.Empty);
			return Assert.IsType<T>(run.Current);
		}

		[Fact]
		public void AuthViewSavesLoginAndPasswordAndTheNextRequestUsesThem()
		{
			string[] first = run.SignUp();
			// After the second sign-up the program runs as the second user, and AuthView below
			// switches it back to the first.
			run.SignUp();
			AuthView auth = Open<AuthView>(Open<SettingsMenu>(run.Current, "OnSettingsActivate"), "OnAuthActivate");
			run.Do(() => ProgramRun.Get<MaskedEdit>(auth, "mskLogin").Value = first[0]);
			run.Do(() => ProgramRun.Get<MaskedEdit>(auth, "mskPassword").Value = first[1]);
			run.Call(auth, "OnAccept", null, EventArgs.Empty);
			// Zeroes the balance, so the value shown after the "Баланс" item comes from a request
			// made with the saved credentials.
			run.Do(() => Global.User.Balance = new Money());
			run.Menu("Баланс");
			Assert.Equal("Баланс: 100.00 р.", run.BalanceShown);
			run.Do(() => Global.User.Login = "");
			// The login is cleared in memory first, so reading it back from storage proves that
			// OnAccept saved it.
			Storage.Load(Global.User);
			Assert.Equal(first[0], Global.User.Login);
		}

		[Fact]
		public void ForgottenPasswordLinksAndReminderViewLeadToPasswordReminderThatSendsMp()
		{
			string[] user = run.SignUp();
			LoginScreen login = run.Do(() => new LoginScreen());
			run.Do(() => ScreenManager.GoForward(login));
			run.Do(() => ProgramRun.Get<MaskedEdit>(login, "mskLogin").Value = user[0]);
			run.Call(login, "OnOK", null, EventArgs.Empty);
			// The forgotten-password link is the only LinkLabel in the login screen's contents.
			run.Press(ProgramRun.Get<ScrollableControl>(login, "contents").Controls.OfType<LinkLabel>().Single());
			Assert.IsType<PasswordReminder>(run.Current);
			AuthView auth = run.Do(() => new AuthView(Global.User));
			run.Do(() => ScreenManager.GoForward(auth));
			run.Press(ProgramRun.Get<LinkLabel>(auth, "llForgetPassword"));
			Assert.IsType<PasswordReminder>(run.Current);

			run.Do(() => ScreenManager.GoHome());
			// A wrong password makes the balance request lead to ReminderView.
			run.Do(() => Global.User.Password = "000000");
			run.Menu("Баланс");
			PasswordReminder reminder = Open<PasswordReminder>(Assert.IsType<ReminderView>(run.Current), "btnCreate_Click");
			run.Call(reminder, "btnOk_Click", null, EventArgs.Empty);
			Assert.Equal("SMS отправлена!", run.LastMessage);
			// The last line of the SMS log must end with the tab-separated fields "4443" and "mp".
			Assert.EndsWith("\t4443\tmp", File.ReadAllLines(OpenNETCF.Phone.Sms.Sms.LogFile).Last());
			Assert.IsType<MainScreen>(run.Current);
		}

		[Fact]
		public void UpdateViewFindsTheNewVersionAndDownloadsTheCab()
		{
			run.SignUp();
			UpdateView view = Open<UpdateView>(Open<SettingsMenu>(run.Current, "OnSettingsActivate"), "OnUpdatesActivate");
			string cab = Path.Combine(Global.AppPath, "app.cab");
			File.Delete(cab);
			int shown = 0;
			// Counts modal progress screens as they open. From the second one on, message boxes
			// are answered No.
			CancelEventHandler noInstall = (screen, e) =>
			{
				if (screen is ModalProgressScreen && ++shown == 2)
					run.Reply = DialogResult.No;
			};
			// Yes answers the boxes asked before that point.
			run.Reply = DialogResult.Yes;
			ScreenManager.BeginGoForward += noInstall;
			try
			{
				run.Call(view, "OnCheckUpdate", null, EventArgs.Empty);
			}
			finally
			{
				ScreenManager.BeginGoForward -= noInstall;
				run.Reply = DialogResult.OK;
			}
			Assert.Contains(run.Messages, m => m.StartsWith("Обнаружена новая версия 2.2.0.0"));
			Assert.StartsWith("Приложение успешно загружено в " + Global.AppPath, run.LastMessage);
			// A CAB file begins with the ASCII signature "MSCF".
			Assert.Equal("MSCF", Encoding.ASCII.GetString(File.ReadAllBytes(cab), 0, 4));
			Assert.Same(view, run.Current);
		}

		[Fact]
		public void UpdatePeriodIsSavedAndOnceOverTheMainScreenChecksByItself()
		{
			run.SignUp();
			UpdateView view = Open<UpdateView>(Open<SettingsMenu>(run.Current, "OnSettingsActivate"), "OnUpdatesActivate");
			Control.ControlCollection items = ProgramRun.Get<ScrollableControl>(view, "contents").Controls;
			try
			{
				// Ticks the only check box and picks 30 in the only combo box, and OnBack saves
				// them.
				run.Press(items.OfType<CheckBox>().Single());
				run.Do(() => items.OfType<ComboBox>().Single().SelectedItem = 30);
				run.Call(view, "OnBack", null, EventArgs.Empty);
				// Sets 7 in memory, so reading 30 back after Load proves the value was saved.
				run.Do(() => Global.User.Config.updatePeriod = 7);
				Storage.Load(Global.User);
				Assert.Equal(30, Global.User.Config.updatePeriod);
				Assert.True(Global.User.Config.checkForUpdates);
				// 31 days back is one more than the saved period of 30, so showing MainScreen
				// again is expected to check for an update. The No reply declines it.
				run.Do(() => Global.User.Config.lastUpdate = DateTime.Now.AddDays(-31));
				run.Reply = DialogResult.No;
				run.Do(() => ScreenManager.GoHome());
				run.Do(() => ScreenManager.GoForward(MainScreen.Instance));
				Assert.StartsWith("Обнаружена новая версия 2.2.0.0", run.LastMessage);
			}
			finally
			{
				run.Reply = DialogResult.OK;
				// Turns checking off, so later visits to the main screen in the shared run do not
				// start a check.
				run.Do(() => Global.User.Config.checkForUpdates = false);
			}
		}

		[Fact]
		public void InfoMenuShowsAboutAndHelp()
		{
			run.SignUp();
			InfoMenu info = Open<InfoMenu>(run.Current, "OnInfoActivate");
			AboutView about = Open<AboutView>(info, "OnAbout");
			// Paints AboutView into a 240×294 bitmap, and passes as long as OnPaint does not
			// throw.
			using (Bitmap screen = new Bitmap(240, 294))
			using (Graphics g = Graphics.FromImage(screen))
				run.Call(about, "OnPaint", new PaintEventArgs(g, new Rectangle(0, 0, 240, 294)));
			run.Menu("OK");
			HelpView help = Open<HelpView>(info, "OnHelp");
			Assert.Contains("support@", run.Do(() => ProgramRun.Get<Label>(help, "support").Text));
			run.Menu("OK");
			Assert.Same(info, run.Current);
		}

		[Fact]
		public void PluginInThePluginsFolderIsStarted()
		{
			string dir = Path.Combine(Global.AppPath, "Plugins");
			Directory.CreateDirectory(dir);
			// Compiles against the assembly that declares IPlugin and writes the dll into the
			// Plugins folder. Of the three types in the source, only TestPlugin is concrete, and
			// its Start stores "started" under "plugin" in the AppDomain data checked below.
			CompilerParameters options = new CompilerParameters(new[] { typeof(IPlugin).Assembly.Location }, Path.Combine(dir, "TestPlugin.dll"));
			CompilerResults built = new CSharpCodeProvider().CompileAssemblyFromSource(options,
				"public interface ISubPlugin : IXTADOR.Core.IPlugin {}" +
				" public abstract class PluginBase : ISubPlugin { public abstract void Start(); public void Stop() {} public string Name { get { return \"base\"; } } }" +
				" public class TestPlugin : IXTADOR.Core.IPlugin { public void Start() { System.AppDomain.CurrentDomain.SetData(\"plugin\", \"started\"); }" +
				" public void Stop() {} public string Name { get { return \"test\"; } } }");
			Assert.False(built.Errors.HasErrors);
			try
			{
				new PluginManager().LoadPlugins();
				Assert.Equal("started", AppDomain.CurrentDomain.GetData("plugin"));
			}
			finally
			{
				// Removes the folder and the dll even when the asserts fail.
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void LogWritesDateAndTimeAndTheCallerOnItsOwnLine()
		{
			string log = Path.Combine(Global.AppPath, "log.txt");
			// Only text written after this offset is read. The log is read as code page 1251, one
			// byte per character, so the byte length is also a character index.
			long start = File.Exists(log) ? new FileInfo(log).Length : 0;
			// Reading this VersionInfo is expected to write a bug report to the log.
			new VersionInfo().ReadXml(new XmlTextReader(new StringReader("<VersionInfo><Version>x</Version></VersionInfo>")));
			string[] lines = File.ReadAllText(log, Encoding.GetEncoding(1251)).Substring((int)start).Split(new[] { "\r\n" }, StringSplitOptions.None);
			Assert.Equal("BUG REPORT", lines[0]);
			// The second line is the time, with the day not zero-padded, and must be within a
			// minute of now.
			DateTime time = DateTime.ParseExact(lines[1], "d.MM.yyyy HH:mm:ss", null);
			Assert.True(Math.Abs((DateTime.Now - time).TotalMinutes) < 1);
			Assert.Equal("Caller type: IXTADOR.Net.VersionInfo", lines[2]);
			Assert.StartsWith("Exception type: ", lines[3]);
		}
	}
}
