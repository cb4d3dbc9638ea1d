/*
 * xUnit tests that drive the program's screens and controls through one shared ProgramRun fixture,
 * which xUnit injects into every class in the "Program" collection and runs those classes one
 * after another. Each test creates screens or controls inside run.Do and invokes non-public
 * handlers by name through run.Call. It then checks the fixture's current screen and last message,
 * the static Global.User, control text, or pixels from a bitmap the control draws. The sign-up
 * tests rely on run.SignUp returning the phone number at index 0 and the password at index 1, as
 * later lines use them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IXTADOR.Basics;
using IXTADOR.Core;
using IXTADOR.Interface.PPC;
using Xunit;

namespace IXTADOR.Tests
{
	/// <summary>
	/// Sign-up, password, sign-in and the main screen, as mwForm starts them
	/// </summary>
	[Collection("Program")]
	public class StartTests
	{
		/// <summary>
		/// Shared by every test in the collection, so screens pushed and Global.User changes made
		/// by one test stay visible to the next.
		/// </summary>
		readonly ProgramRun run;

		public StartTests(ProgramRun run)
		{
			this.run = run;
		}

		[Fact]
		public void StartShowsLoginScreenThatRefusesAShortNumber()
		{
			Assert.Equal(typeof(LoginScreen), run.FirstScreen);
			LoginScreen login = run.Do(() => new LoginScreen());
			run.Do(() => ScreenManager.GoForward(login));
			// Six digits, fewer than the ten that fill the mask in the paste test below, so OnOK
			// must refuse the number and leave this screen on top.
			run.Do(() => ProgramRun.Get<MaskedEdit>(login, "mskLogin").Value = "903123");
			run.Call(login, "OnOK", null, EventArgs.Empty);
			Assert.Equal("Номер телефона введён неверно.", run.LastMessage);
			Assert.Same(login, run.Current);
		}

		[Fact]
		public void PhoneFieldFocusedOnShowTakesTheFirstDigitTyped()
		{
			LoginScreen login = run.Do(() => new LoginScreen());
			run.Do(() => ScreenManager.GoForward(login));
			MaskedEdit phone = ProgramRun.Get<MaskedEdit>(login, "mskLogin");
			// The key press goes straight to the field's own handler without focusing it first, so
			// "(9" shows the digit went into the first slot after the bracket.
			run.Call(phone, "OnKeyPress", new KeyPressEventArgs('9'));
			Assert.StartsWith("(9", run.Do(() => phone.Text));
		}

		[Fact]
		public void PhoneFieldKeepsItsMaskOnAPasteTooLongAndOnAnEmptyValue()
		{
			LoginScreen login = run.Do(() => new LoginScreen());
			run.Do(() => ScreenManager.GoForward(login));
			MaskedEdit phone = ProgramRun.Get<MaskedEdit>(login, "mskLogin");
			run.Do(delegate
			{
				phone.Value = "9031234567";
				// Index 13 is the last digit slot of "(903)123-45-67", so the two pasted digits
				// overflow the mask and the text must stay unchanged.
				phone.Select(13, 1);
				Clipboard.SetText("78");
			});
			run.Call(phone, "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.V));
			Assert.Equal("(903)123-45-67", run.Do(() => phone.Text));

			// The error flag is set first, so clearing the value must still show the blank mask
			// rather than an empty string.
			run.Do(() => phone.ErrorInvalid = true);
			run.Do(() => phone.Value = "");
			Assert.Equal("(   )   -  -  ", run.Do(() => phone.Text));
		}

		[Fact]
		public void CancelledMoveForwardKeepsTheScreenOnTopAndTheFormLaidOut()
		{
			LoginScreen login = run.Do(() => new LoginScreen());
			run.Do(() => ScreenManager.GoForward(login));
			int layouts = 0;
			// ScreenManager.BeginGoForward is static, so the handler is removed in finally to keep
			// the cancel from reaching later tests.
			CancelEventHandler cancel = (screen, e) => e.Cancel = true;
			ScreenManager.BeginGoForward += cancel;
			try
			{
				run.Do(() => ScreenManager.MoveForward(new LoginScreen()));
			}
			finally
			{
				ScreenManager.BeginGoForward -= cancel;
			}
			Assert.Same(login, run.Current);
			Assert.True(run.Do(() => run.Form.Controls.Contains(login)));
			// A single PerformLayout must raise exactly one Layout event on the form after the
			// cancelled move.
			LayoutEventHandler counter = (o, e) => layouts++;
			run.Do(delegate
			{
				run.Form.Layout += counter;
				run.Form.PerformLayout();
				run.Form.Layout -= counter;
			});
			Assert.Equal(1, layouts);
		}

		[Fact]
		public void NewNumberRegistersAndItsPasswordLeadsToTheMainScreen()
		{
			string[] user = run.SignUp();
			Assert.Equal(User.Status.Registred, Global.User.State);
			Assert.Equal(user[1], Global.User.Password);
			Assert.Equal("Баланс: 100.00 р.", run.BalanceShown);
		}

		[Fact]
		public void KnownNumberSignsInWithItsPasswordAndAWrongOneEndsAtReminder()
		{
			string[] user = run.SignUp();
			// The correct password is entered first and "000000" second, so the loop ends on the
			// screen shown after a wrong password.
			foreach (string password in new[] { user[1], "000000" })
			{
				LoginScreen login = run.Do(() => new LoginScreen());
				run.Do(() => ScreenManager.GoForward(login));
				run.Do(() => ProgramRun.Get<MaskedEdit>(login, "mskLogin").Value = user[0]);
				run.Call(login, "OnOK", null, EventArgs.Empty);
				Assert.Equal(User.Status.WaitInputPassword, Global.User.State);
				run.Do(() => ProgramRun.Get<MaskedEdit>(login, "mskPassword").Value = password);
				run.Call(login, "OnOK", null, EventArgs.Empty);
			}
			Assert.IsType<ReminderView>(run.Current);
			// Going back from the reminder reaches the main screen, which the first, successful
			// pass pushed.
			run.Do(() => ScreenManager.GoBack());
			Assert.IsType<MainScreen>(run.Current);
		}

		[Fact]
		public void MainScreenAsksForTheBalanceAndExitSavesTheSettingsForTheNextStart()
		{
			string[] user = run.SignUp();
			// The balance is zeroed so that 100.00 can only come from the request sent by the
			// "Баланс" menu item.
			run.Do(() => Global.User.Balance = new Money());
			Assert.Equal("Баланс: 0.00 р.", run.BalanceShown);
			run.Menu("Баланс");
			Assert.Equal("Баланс: 100.00 р.", run.BalanceShown);

			run.Call(run.Form, "mwForm_Closing", null, new System.ComponentModel.CancelEventArgs());
			// The login is cleared so that LoadSettings can only get it back from what the closing
			// handler saved.
			run.Do(() => Global.User.Login = "");
			Global.LoadSettings();
			Assert.Equal(user[0], Global.User.Login);
			Assert.IsType<MainScreen>(run.Do(() => typeof(mwForm).GetProperty("FirstScreen", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(run.Form)));
		}

		/// <summary>A paint of the control and the paint that its own Refresh leads to</summary>
		Bitmap Shot(Control control)
		{
			// Both draws go into the same bitmap, so the returned image holds the second paint.
			return run.Do(delegate
			{
				Bitmap b = new Bitmap(control.Width, control.Height);
				control.DrawToBitmap(b, new Rectangle(0, 0, b.Width, b.Height));
				control.DrawToBitmap(b, new Rectangle(0, 0, b.Width, b.Height));
				return b;
			});
		}

		ArrangementControl Strip(int width, params AlphaImageControl[] buttons)
		{
			return run.Do(delegate
			{
				// The buttons are added before the size is set, so the resize lays out all of
				// them.
				ArrangementControl strip = new ArrangementControl();
				strip.Controls.AddRange(buttons);
				strip.Size = new Size(width, 60);
				return strip;
			});
		}

		[Fact]
		public void ButtonStripCentresALoneLastButtonAndRedrawsWithNewColours()
		{
			Func<AlphaImageControl> ok = () => run.Do(() => new AlphaImageControl("ok_actv.png", "ok_psv.png"));
			ArrangementControl three = Strip(360, ok(), ok(), ok());
			// At width 360 three buttons sit in one row, 120 apart. At 240 only two fit, and the
			// third is centred below at 61.
			Assert.Equal(new[] { 1, 121, 241 }, run.Do(() => three.Controls.Cast<Control>().Select(c => c.Left).ToArray()));
			ArrangementControl two = Strip(240, ok(), ok(), ok());
			Assert.Equal(new[] { 1, 121, 61 }, run.Do(() => two.Controls.Cast<Control>().Select(c => c.Left).ToArray()));

			// A first shot before the colours change lets the second shot check that the strip
			// redraws with the new colours.
			Shot(two);
			run.Do(delegate
			{
				two.TopColor = Color.Red;
				two.BottomColor = Color.Red;
			});
			Assert.Equal(Color.Red.ToArgb(), Shot(two).GetPixel(100, 5).ToArgb());
		}

		[Fact]
		public void ImageButtonShowsAnImageSetLaterAndKeepsItPressedWithoutAPressedImage()
		{
			AlphaImageControl later = run.Do(() => new AlphaImageControl());
			run.Do(() => later.ImageNormal = new AlphaImage("ok_actv.png"));
			AlphaImageControl noPressed = run.Do(() => new AlphaImageControl("ok_actv.png", "none_psv.png"));
			// Covers an image set after construction and a pressed image that is missing. After
			// Down, both must show the same colour at 24,24 inside the button.
			foreach (AlphaImageControl button in new[] { later, noPressed })
			{
				ArrangementControl strip = Strip(240, button);
				run.Do(() => button.Down());
				Color shown = Shot(strip).GetPixel(run.Do(() => button.Left) + 24, run.Do(() => button.Top) + 24);
				Assert.Equal(Color.FromArgb(250, 170, 50).ToArgb(), shown.ToArgb());
			}
		}

		[Fact]
		public void SimpleButtonShowsItsParentsBackgroundBesideItsImage()
		{
			SimpleButton button = run.Do(delegate
			{
				// The parent is white, so the pixel at 100,60 beside the image must show the
				// parent's colour.
				Control parent = new Control();
				parent.BackColor = Color.White;
				SimpleButton b = new SimpleButton("ok_actv.png", "ok_psv.png");
				parent.Controls.Add(b);
				return b;
			});
			Assert.Equal(Color.White.ToArgb(), Shot(button).GetPixel(100, 60).ToArgb());
		}
	}
}
