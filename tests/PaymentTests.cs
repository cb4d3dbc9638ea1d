/*
 * Tests the payment screens reached from the main screen: FavoritesView and its popup, the
 * provider tree and search, FavoriteEditor, FavoritePayView with SubmitPayment and SuccessPayment,
 * FastPayEditor and the Contact bank picker, plus two controls on their own. Open gives each test
 * a new user and clears ViewsController's favoritesView field, so the favourites view is as in a
 * freshly started program. Saved favourites go to the server; "Обновить" reloads them, and
 * Global.Favorites holds what the program last loaded.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IXTADOR.Basics;
using IXTADOR.Core;
using IXTADOR.Interface.PPC;
using IXTADOR.Interface.PPC.PaymentController;
using Xunit;

namespace IXTADOR.Tests
{
	/// <summary>
	/// The main screen's payment button and what hangs off it: favourites, providers, payments
	/// </summary>
	[Collection("Program")]
	public class PaymentTests
	{
		readonly ProgramRun run;

		public PaymentTests(ProgramRun run)
		{
			this.run = run;
		}

		/// <summary>Signs a new user up and presses the payment button of a freshly started program</summary>
		FavoritesView Open()
		{
			run.SignUp();
			// A private static field, set to null through reflection.
			typeof(ViewsController).GetField("favoritesView", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			run.Call(run.Current, "OnFavorites", null, EventArgs.Empty);
			return Assert.IsType<FavoritesView>(run.Current);
		}

		void Button(object screen)
		{
			run.Press(ProgramRun.Get<ArrangementControl>(screen, "buttons").Controls[0]);
		}

		/// <summary>Taps the favourite, then the item of its menu (0 pay, 1 edit, 2 delete)</summary>
		void Choose(FavoritesView view, int item)
		{
			// y 5 lands in the first row, the only favourite.
			run.Tap(ProgramRun.Get<BListView>(view, "list"), 5);
			BPopupMenu menu = ProgramRun.Get<BPopupMenu>(view, "menu");
			Assert.True(run.Do(() => menu.Visible));
			// Once the menu shows, the item is clicked in code rather than tapped.
			run.Do(() => ((BMenuItem)menu.BaseItems[item]).PerformClick());
		}

		FavoriteEditor NewFavorite(FavoritesView view, int prv)
		{
			Button(view);
			ProvidersTreeView tree = Assert.IsType<ProvidersTreeView>(run.Current);
			// Providers sit one level under the top nodes, and the first one with the id is taken;
			// First throws InvalidOperationException if none has it.
			TreeNode node = run.Do(() => ProgramRun.Get<TreeView>(tree, "treeView").Nodes.Cast<TreeNode>()
				.SelectMany(n => n.Nodes.Cast<TreeNode>()).First(n => ((Provider)n.Tag).id == prv));
			// Activating the provider's node opens FavoriteEditor.
			run.Call(tree, "OnActivate", node);
			return Assert.IsType<FavoriteEditor>(run.Current);
		}

		void Add(FavoritesView view, int prv, string account)
		{
			FavoriteEditor editor = NewFavorite(view, prv);
			// extras[0] is the field that becomes the account.
			run.Do(() => ProgramRun.Get<System.Collections.Generic.List<MaskedEdit>>(editor, "extras")[0].Value = account);
			Button(editor);
			Assert.Equal("Платеж сохранен", run.LastMessage);
			Assert.Same(view, run.Current);
		}

		[Fact]
		public void NewFavoriteRefusesAnAccountOffItsMaskIsSavedAndReadBackAfterARestart()
		{
			FavoritesView view = Open();
			FavoriteEditor editor = NewFavorite(view, 202);
			MaskedEdit account = ProgramRun.Get<System.Collections.Generic.List<MaskedEdit>>(editor, "extras")[0];
			run.Do(() => account.Focus());
			foreach (char c in "12345")
				run.Call(account, "OnKeyPress", new KeyPressEventArgs(c));
			Button(editor);
			Assert.Equal("Неверно введены реквезиты.", run.LastMessage);
			Assert.Same(editor, run.Current);

			// Setting Value directly gives the full 10 digits.
			run.Do(() => account.Value = "9031112233");
			Button(editor);
			Assert.Equal("Платеж сохранен", run.LastMessage);
			Assert.Equal(1, run.Do(() => ProgramRun.Get<BListView>(view, "list").BaseItems.Count));

			PaymentBase saved = Global.Favorites.GetByIndex(0);
			// A pay date is set before saving so that the round trip checks it too.
			saved.payDate = new DateTime(2026, 1, 31, 12, 34, 56);
			Storage.Save(Global.Favorites);
			FavoriteList restarted = new FavoriteList();
			// A new FavoriteList loaded from storage stands in for a restart.
			Storage.Load(restarted);
			Assert.Equal(202, restarted.GetByIndex(0).Recipient.id);
			Assert.Equal("9031112233", restarted.GetByIndex(0).Fields.Account.value);
			Assert.Equal(saved.payDate, restarted.GetByIndex(0).payDate);
		}

		/// <summary>A new favourite of the provider, chosen for payment from the list</summary>
		FavoritePayView PayNewFavorite(int prv)
		{
			FavoritesView view = Open();
			Add(view, prv, "9031112233");
			Choose(view, 0);
			return Assert.IsType<FavoritePayView>(run.Current);
		}

		[Fact]
		public void FavoritePaidWithCommissionLowersTheBalance()
		{
			FavoritePayView pay = PayNewFavorite(202);
			run.Do(() => ProgramRun.Get<MoneyEditor>(pay, "moneyEditor").Value = new Money(50, 0));
			Button(pay);
			SubmitPayment submit = Assert.IsType<SubmitPayment>(run.Current);
			Button(submit);
			SuccessPayment success = Assert.IsType<SuccessPayment>(run.Current);
			run.Press(ProgramRun.Get<AlphaImageControl>(success, "buttonBack"));
			Assert.IsType<MainScreen>(run.Current);
			// 100.00 - 49.25 = 50.75 taken for 50.00, so provider 202 adds 0.75 of commission.
			Assert.Equal("Баланс: 49.25 р.", run.BalanceShown);
		}

		[Fact]
		public void AmountOfNothingIsRefusedAndOneAboveTheBalanceEndsWithTheServersMessage()
		{
			FavoritePayView pay = PayNewFavorite(201);
			// An empty amount is refused before any submit screen.
			Button(pay);
			Assert.Equal("Укажите сумму.", run.LastMessage);
			run.Do(() => ProgramRun.Get<MoneyEditor>(pay, "moneyEditor").Value = new Money(150, 0));
			Button(pay);
			Button(Assert.IsType<SubmitPayment>(run.Current));
			// 150.00 is above the 100.00 balance, so the server refuses the payment and the
			// balance stays as it was.
			Assert.Equal("Недостаток средств", run.LastMessage);
			Assert.Equal("100.00", Global.User.Balance.ToString());
		}

		[Fact]
		public void FastPayOfAFixedSumWithCommissionHandsOnThePaymentWithTheCommission()
		{
			// The clone keeps the shared ProviderMW unchanged; 1.5% of the fixed 50.00 is 0.75.
			Provider prv = (Provider)Provider.ProviderMW.Clone();
			prv.cms = 1.5f;
			prv.fixedSum = new Money(50, 0);
			FastPayEditor editor = run.Do(() => new FastPayEditor(prv));
			run.Do(() => ScreenManager.GoForward(editor));
			run.Do(() => ProgramRun.Get<System.Collections.Generic.List<MaskedEdit>>(editor, "extras")[0].Value = "9031112233");
			int completed = 0;
			// Counts how many times CompleteEdit is raised; one press must raise it once.
			editor.CompleteEdit += delegate { completed++; };
			Button(editor);
			Assert.Equal(1, completed);
			Assert.Equal("50.75", editor.EditedPayment.FromAmount.ToString());
			Assert.Equal("50.00", editor.EditedPayment.ToAmount.ToString());
			// Goes back so the pushed editor doesn't stay current for later tests.
			run.Do(() => ScreenManager.GoBack());
		}

		[Fact]
		public void MoneyEditorShowsTheAmountItIsMadeWith()
		{
			// The 25 kopecks show as .25.
			Assert.Equal("50.25", run.Do(() => new MoneyEditor(new Money(50, 25)).Value.ToString()));
		}

		[Fact]
		public void EditedFavoriteKeepsItsNewTitleOnTheServer()
		{
			FavoritesView view = Open();
			Add(view, 201, "9031112233");
			// Item 1 of the popup edits the favourite.
			Choose(view, 1);
			FavoriteEditor editor = Assert.IsType<FavoriteEditor>(run.Current);
			run.Do(() => ProgramRun.Get<TextBoxClipboard>(editor, "tbPayTitle").Text = "Мама");
			Button(editor);
			Assert.Equal("Платеж сохранен", run.LastMessage);
			run.Menu("Обновить");
			// The title read after the refresh comes from the server, so the edit was saved there.
			Assert.Equal("Мама", Global.Favorites.GetByIndex(0).Title);
		}

		[Fact]
		public void DeletedFavoriteIsGoneFromTheServer()
		{
			FavoritesView view = Open();
			Add(view, 201, "9031112233");
			run.Reply = DialogResult.Yes;
			try
			{
				Choose(view, 2);
			}
			finally
			{
				// The answer goes back to OK even if Choose throws.
				run.Reply = DialogResult.OK;
			}
			Assert.Empty(run.Do(() => ProgramRun.Get<BListView>(view, "list").BaseItems));
			run.Menu("Обновить");
			// Gone from the list at once and from the server after the refresh.
			Assert.Empty(Global.Favorites);
		}

		[Fact]
		public void SearchFindsProvidersByTheStartOfTheNameAndOpensTheEditor()
		{
			Button(Open());
			run.Menu("Поиск провайдера");
			ProviderSearcher searcher = Assert.IsType<ProviderSearcher>(run.Current);
			run.Do(() => ProgramRun.Get<TextBox>(searcher, "tbInput").Text = "опер");
			BListView list = ProgramRun.Get<BListView>(searcher, "list");
			// "опер" matches the start of two provider names.
			Assert.Equal(2, run.Do(() => list.BaseItems.Count));
			// y = ItemHeight + 5 taps the second row, which is provider 202.
			run.Tap(list, list.ItemHeight + 5);
			FavoriteEditor editor = Assert.IsType<FavoriteEditor>(run.Current);
			Assert.Equal(202, editor.EditedPayment.Recipient.id);
		}

		[Fact]
		public void SmartLabelGivenNewTextAfterSizingWrapsItAndGrows()
		{
			string text = "Оплата услуг провайдера без комиссии в любое время суток";
			string[] shown = run.Do(delegate
			{
				using (Panel parent = new Panel())
				{
					SmartLabel label = new SmartLabel();
					parent.Controls.Add(label);
					label.Text = "Оператор";
					label.Width = 100;
					int oneLine = label.Height;
					label.Text = text;
					// GetLine(0) and whether the label grew, measured against its height with the
					// short text at the same width.
					return new[] { label.GetLine(0), (label.Height > oneLine).ToString() };
				}
			});
			// The first line must be a start of the long text, so the text was wrapped rather than
			// cut.
			Assert.StartsWith(shown[0], text);
			Assert.Equal("True", shown[1]);
		}

		[Fact]
		public void ContactBankChosenByRegionAndCityGoesIntoTheAccount()
		{
			FavoritesView view = Open();
			FavoriteEditor editor = NewFavorite(view, Provider.CONTACT_ID);
			// The first button in the editor's contents opens ContactBankSelector.
			run.Press(run.Do(() => ProgramRun.Get<ScrollableControl>(editor, "contents").Controls.OfType<Button>().First()));
			ContactBankSelector banks = Assert.IsType<ContactBankSelector>(run.Current);
			foreach (string box in new[] { "boxRegion", "boxCity", "boxBank" })
				run.Do(() => ProgramRun.Get<ComboBox>(banks, box).SelectedIndex = 0);
			// Choosing the bank closes the selector and brings the editor back.
			Assert.Same(editor, run.Current);
			Button(editor);
			// The chosen bank's value becomes the favourite's account.
			Assert.Equal("1001", Global.Favorites.GetByIndex(0).Fields.Account.value);
		}
	}
}
