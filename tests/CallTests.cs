/*
 * Tests the callback call order. OpenCall signs up a fresh user, opens TalkMenu through its
 * OnTalkActivate handler, presses the item whose _text is "Звонок" and types the number into
 * ComutatorView. PressButton presses the first button of whatever screen it is given.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using IXTADOR.Interface.PPC;
using Xunit;

namespace IXTADOR.Tests
{
	/// <summary>
	/// The callback call: TalkMenu's "Звонок", ComutatorView, the order and its success screen
	/// </summary>
	[Collection("Program")]
	public class CallTests
	{
		readonly ProgramRun run;

		public CallTests(ProgramRun run)
		{
			this.run = run;
		}

		ComutatorView OpenCall(string number)
		{
			run.SignUp();
			run.Call(run.Current, "OnTalkActivate", null, EventArgs.Empty);
			TalkMenu talk = Assert.IsType<TalkMenu>(run.Current);
			// The item is found by its _text field rather than the control's Text.
			run.Press(talk.Controls.Cast<Control>().First(c => ProgramRun.Get<string>(c, "_text") == "Звонок"));
			ComutatorView view = Assert.IsType<ComutatorView>(run.Current);
			run.Do(() => ProgramRun.Get<MaskedEdit>(view, "mskPhoneNumber").Value = number);
			return view;
		}

		void PressButton(object screen)
		{
			run.Press(run.Do(() => ProgramRun.Get<ArrangementControl>(screen, "buttons").Controls[0]));
		}

		[Fact]
		public void CallShowsTheTariffAndItsHelp()
		{
			// An empty number is enough here, since only the contents and the help link are
			// checked.
			ComutatorView view = OpenCall("");
			Control[] items = run.Do(() => ProgramRun.Get<ScrollableControl>(view, "contents").Controls.Cast<Control>().ToArray());
			Assert.Contains(items, c => c.Text == "в Россию, США, Канаду и Китай 5 руб.");
			run.Press(items.OfType<LinkLabel>().Single());
			Assert.Equal("Как позвонить?", run.Do(() => ((TypicalScreen)run.Current).HeaderText));
		}

		[Fact]
		public void AShortNumberIsRefused()
		{
			// Ten digits, one short of the minimum: the message appears and the same view stays
			// current.
			ComutatorView view = OpenCall("7903123456");
			PressButton(view);
			Assert.Equal("Номер телефона должен содержать минимум 11 цифр", run.LastMessage);
			Assert.Same(view, run.Current);
		}

		[Fact]
		public void OrderedCallShowsSuccessOkGoesHomeAndTheBalanceDrops()
		{
			PressButton(OpenCall("79031234567"));
			// The success screen is checked by its type name.
			Assert.Equal("ComutatorSuccessView", run.Current.GetType().Name);
			PressButton(run.Current);
			Assert.IsType<MainScreen>(run.Current);
			// The paid order takes 5.00, the tariff shown, from the new user's 100.00.
			Assert.Equal("Баланс: 95.00 р.", run.BalanceShown);
		}
	}
}
