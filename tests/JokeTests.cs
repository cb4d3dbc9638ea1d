/*
 * Tests the prank services reached from TalkMenu: the SMS prank with its persona choice, price
 * label and character counter, the phone prank's confirmation screen, and a prank sent twice
 * straight through SmsJoke.DoJoke. Screens are driven by calling their handlers with run.Call
 * rather than pressing controls. Each test starts with a freshly signed-up user, and the balances
 * checked are 100.00 less the prices paid.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using IXTADOR.Basics;
using IXTADOR.Basics.Jokes;
using IXTADOR.Core;
using IXTADOR.Interface.PPC;
using Xunit;

namespace IXTADOR.Tests
{
	/// <summary>
	/// SMS and phone pranks from TalkMenu, with the jokes of Settings/Jokes.xml
	/// </summary>
	[Collection("Program")]
	public class JokeTests
	{
		readonly ProgramRun run;

		public JokeTests(ProgramRun run)
		{
			this.run = run;
		}

		TalkMenu Talk()
		{
			run.Call(run.Current, "OnTalkActivate", null, EventArgs.Empty);
			return Assert.IsType<TalkMenu>(run.Current);
		}

		void Number(string digits)
		{
			TelNumberEditor editor = Assert.IsType<TelNumberEditor>(run.Current);
			// Digits go straight into the mask field, then OnOk is called; fewer than 10 digits
			// are refused.
			run.Do(() => ProgramRun.Get<MaskedEdit>(editor, "mskTel").Value = digits);
			run.Call(editor, "OnOk", null, EventArgs.Empty);
		}

		/// <summary>Taps the row: the list picks it from the tap's height and activates it</summary>
		void Tap(JokesListView view, int index)
		{
			BListView list = ProgramRun.Get<BListView>(view, "list");
			// y lands 5 pixels inside row index: index 1 with ItemHeight 20 gives 25, and x 10 is
			// inside the row too.
			MouseEventArgs tap = new MouseEventArgs(MouseButtons.Left, 1, 10, list.ItemHeight * index + 5, 0);
			run.Call(list, "OnMouseDown", tap);
			// The list acts on the pair of down and up, as on a tap.
			run.Call(list, "OnMouseUp", tap);
		}

		[Fact]
		public void SmsFromAPersonaPaysItsPriceAndGoesHome()
		{
			run.SignUp();
			run.Call(Talk(), "OnSMSMessage", null, EventArgs.Empty);
			Number("903123");
			Assert.Equal("Введённый номер должен содержать 10 символов", run.LastMessage);
			Number("9031234567");
			SmsJokePersonSelector person = Assert.IsType<SmsJokePersonSelector>(run.Current);
			// The default option costs 5; the label text ends with a space.
			Assert.Equal("Стоимость услуги: 5 руб. ", ProgramRun.Get<Label>(person, "lSumm").Text);
			run.Do(() => ProgramRun.Get<RadioButton>(person, "rbPerson").Checked = true);
			// Choosing rbPerson raises the price to 10.
			Assert.Equal("Стоимость услуги: 10 руб. ", ProgramRun.Get<Label>(person, "lSumm").Text);
			run.Call(person, "OnNext", null, EventArgs.Empty);
			SmsJokesListView personas = Assert.IsType<SmsJokesListView>(run.Current);
			// Three personas, in this order.
			Assert.Equal(new[] { "Ваш начальник", "Дед Мороз", "Инопланетяне" }, personas.Jokes.Select(j => j.Description));
			Tap(personas, 0);
			SmsEditor sms = Assert.IsType<SmsEditor>(run.Current);
			run.Do(() => ProgramRun.Get<TextBoxClipboard>(sms, "tbEditor").Text = "Привет");
			// "Привет" has 6 characters and 68 remain, so the limit is 74.
			Assert.Equal("Осталось символов: 68", ProgramRun.Get<Label>(sms, "lSymbLeft").Text);
			run.Call(sms, "OnOkClick", null, EventArgs.Empty);
			Assert.Equal("Сообщение отправлено!", run.LastMessage);
			Assert.IsType<MainScreen>(run.Current);
			// The persona SMS costs 10: 100.00 - 10 = 90.00.
			Assert.Equal("90.00", Global.User.Balance.ToString());
		}

		[Fact]
		public void PhonePrankShowsItsPriceAndPays()
		{
			run.SignUp();
			run.Call(Talk(), "OnJoke", null, EventArgs.Empty);
			PhoneJokesListView pranks = Assert.IsType<PhoneJokesListView>(run.Current);
			Tap(pranks, 1);
			Number("9031234567");
			JokeSubmitView submit = Assert.IsType<JokeSubmitView>(run.Current);
			Assert.Equal(pranks.Jokes[1].Description, ProgramRun.Get<Label>(submit, "lDesc").Text);
			// The second phone prank costs 15.
			Assert.Equal("15 руб. ", ProgramRun.Get<Label>(submit, "lVal").Text);
			run.Call(submit, "OnOk", null, EventArgs.Empty);
			Assert.Equal("Розыгрыш отправлен!", run.LastMessage);
			Assert.IsType<MainScreen>(run.Current);
			// 100.00 - 15 = 85.00.
			Assert.Equal("85.00", Global.User.Balance.ToString());
		}

		[Fact]
		public void TheSamePersonaSentTwiceKeepsOneTypeField()
		{
			run.SignUp();
			// Uses the first SMS joke straight from Jokes.Instance, with the person persona and an
			// account number, so no screens are involved.
			SmsJoke joke = Jokes.Instance.SmsJokes[0];
			joke.Person = JokePerson.Person;
			joke.Fields.Account.value = "9031234567";
			for (int i = 0; i < 2; i++)
				run.Do(() => joke.DoJoke(null, null));
			// After two sends the fields still hold one "type" field: a repeat must not add a
			// second one.
			Assert.Single(joke.Fields.Cast<FieldItem>(), f => f.name == "type");
			// Both sends are paid at 10 each: 100.00 - 20 = 80.00.
			Assert.Equal("80.00", Global.User.Balance.ToString());
		}
	}
}
