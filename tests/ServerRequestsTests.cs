/*
 * Tests the core's requests directly against a PaymentServer that ServerStand starts, with
 * WebRequest's default proxy pointed at it. Each test signs in one or more new numbers, reading
 * the password from the SMS text the server writes to the stand's writer. The core reports through
 * two callbacks. Progress receives each connection and disposes the one before it, and Keep stores
 * the last result, which the tests assert on right after each call. User, providers and favourites
 * sit in static Global state, so As switches the current user's login and password before requests
 * made for another user.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using IXTADOR.Basics;
using IXTADOR.Basics.Talk;
using IXTADOR.Core;
using IXTADOR.Net;
using IXTADOR.Server;
using Xunit;

namespace IXTADOR.Tests
{
	/// <summary>
	/// Class fixture shared by all tests of ServerRequestsTests. It starts the server once, and the
	/// tests expect every new user to begin with 100.00.
	/// </summary>
	public class ServerStand : IDisposable
	{
		public PaymentServer Server = new PaymentServer(100m);
		public StringWriter Sms = new StringWriter();

		// The running program's listener (mwForm's), set aside while the core is tested alone
		readonly object listener = Listener.GetValue(null);
		/// <summary>
		/// Being static, it is set at type initialisation, before the instance initializer above
		/// reads it, even though it is declared below it.
		/// </summary>
		static readonly System.Reflection.FieldInfo Listener = typeof(HTTPConnection).GetField("ProtocolListener", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);

		public ServerStand()
		{
			// Clears the core's static listener while the fixture lives. Dispose stops the server
			// and then puts the saved listener back.
			Listener.SetValue(null, null);
			Server.Out = TextWriter.Synchronized(Sms);
			Server.Start(0);
			// Every WebRequest in the process that uses the default proxy goes to the server's
			// port from here on.
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Server.Port);
		}

		public void Dispose()
		{
			Server.Stop();
			Listener.SetValue(null, listener);
		}
	}

	/// <summary>
	/// The core's requests, as the screens make them, against the payment server stand-in
	/// </summary>
	public class ServerRequestsTests : IClassFixture<ServerStand>
	{
		/// <summary>
		/// Numbers here start with 903 and ProgramRun's with 905, so the two never hand out the
		/// same number. The first call gives 9031000001.
		/// </summary>
		static int phones;
		readonly ServerStand stand;
		/// <summary>
		/// Written by Keep and read by the asserts after each request.
		/// </summary>
		ProtocolResultEventArgs last;
		IProgressGenerator connection;

		public ServerRequestsTests(ServerStand stand)
		{
			this.stand = stand;
		}

		void Keep(object sender, ProtocolResultEventArgs args)
		{
			last = args;
		}

		/// <summary>
		/// The progress screen gets each connection and disposes it when it closes
		/// </summary>
		void Progress(IProgressGenerator generator)
		{
			// Disposes the previous connection before keeping the new one, so at most one is held.
			if (connection != null)
				connection.Dispose();
			connection = generator;
		}

		/// <summary>
		/// Writes login and password into Global.User, which the following requests sign with.
		/// </summary>
		static void As(string[] user)
		{
			Global.User.Login = user[0];
			Global.User.Password = user[1];
		}

		/// <summary>
		/// Registers a new number, takes the password from the "SMS" and signs in: {login, password}
		/// </summary>
		string[] SignIn()
		{
			string[] user = { "903" + (1000000 + ++phones), "" };
			As(user);
			// Registers with an empty password. The server then writes the password as an SMS
			// line, and the regex takes its digits, or "" if no such line exists.
			Global.User.Register(Progress, Keep);
			Assert.Equal(0, last.ResultCode);
			user[1] = Regex.Match(stand.Sms.ToString(), "SMS to " + user[0] + ": password (\\d+)").Groups[1].Value;
			As(user);
			Global.User.Enter(Progress, Keep);
			Assert.Equal(ProtocolState.OK, last.ProtocolState);
			Assert.Equal(0, last.ResultCode);
			return user;
		}

		void LoadProviders()
		{
			if (Global.Providers.Count == 0)
				Global.Providers.GetServerProviders(Progress, Keep, true);
		}

		[Fact]
		public void UserRegistersSignsInAndGetsBalance()
		{
			string[] user = SignIn();
			// Registering an already registered number is expected to give 299.
			Global.User.Register(Progress, Keep);
			Assert.Equal(299, last.ResultCode);

			// A wrong password is expected to give 150.
			Global.User.Password = "000000";
			Global.User.Enter(Progress, Keep);
			Assert.Equal(150, last.ResultCode);

			As(user);
			// Zeroes the balance, so the 100.00 checked below can only come from the server.
			Global.User.Balance = new Money();
			Global.User.GetBalanceFromServer(Progress, Keep);
			Assert.Equal(0, last.ResultCode);
			Assert.Equal("100.00", Global.User.Balance.ToString());
		}

		[Fact]
		public void PaymentMovesMoneyShowsInReportsAndIsRefusedAboveBalance()
		{
			SignIn();
			LoadProviders();
			Payment pay = new Payment(null, Global.Providers[202]);
			pay.Fields.Account.value = "9161234567";
			pay.ToAmount = Money.Parse("50.00");
			// Adds the recipient's commission to the amount: with a cms of 1.5, 50.00 becomes
			// 50.75. That leaves 100.00 − 50.75 = 49.25.
			pay.FromAmount = pay.ToAmount.CommissionUp(pay.Recipient.cms, pay.Recipient.maxAmount, pay.Recipient.minAmount);
			pay.GenerateTxn();
			PaymentList list = new PaymentList();
			list.Add(pay);
			list.Pay(Progress, Keep);
			Assert.Equal(0, last.ResultCode);
			Assert.Equal(PaymentState.Payed, pay.State);
			Assert.Equal("49.25", Global.User.Balance.ToString());

			PaymentList reports = new PaymentList();
			reports.GetReports(Progress, Keep, PaymentList.Period.Today);
			// Today's report holds exactly this one payment, with the commission included in
			// FromAmount.
			Payment done = (Payment)Assert.Single(reports);
			Assert.Equal("Оператор Б", done.Recipient.name);
			Assert.Equal("50.75", done.FromAmount.ToString());
			reports.GetReports(Progress, Keep, PaymentList.Period.Yesterday);
			Assert.Empty(reports);

			Payment more = new Payment(null, Global.Providers[201]);
			more.Fields.Account.value = "9161234567";
			more.FromAmount = more.ToAmount = Money.Parse("60.00");
			more.GenerateTxn();
			list = new PaymentList();
			list.Add(more);
			list.Pay(Progress, Keep);
			// 60.00 exceeds the 49.25 left, so the server refuses with 220 and the balance stays
			// the same.
			Assert.Equal(220, last.ResultCode);
			Assert.Equal("49.25", Global.User.Balance.ToString());
		}

		[Fact]
		public void TwoPaymentsInOneListAreBothPaid()
		{
			SignIn();
			LoadProviders();
			PaymentList list = new PaymentList();
			Payment[] pays = { new Payment(null, Global.Providers[201]), new Payment(null, Global.Providers[201]) };
			foreach (Payment pay in pays)
			{
				pay.Fields.Account.value = "9161234567";
				pay.FromAmount = pay.ToAmount = Money.Parse("10.00");
				pay.GenerateTxn();
				list.Add(pay);
			}
			// The second payment's TransactionId is raised by one before the list is paid.
			pays[1].TransactionId++;
			list.Pay(Progress, Keep);
			Assert.Equal(0, last.ResultCode);
			Assert.Equal(PaymentState.Payed, pays[0].State);
			Assert.Equal(PaymentState.Payed, pays[1].State);
			// Two payments of 10.00 leave 100.00 − 20.00 = 80.00.
			Assert.Equal("80.00", Global.User.Balance.ToString());
		}

		[Fact]
		public void FavouritesAreSavedReadAtSignInAndRemoved()
		{
			SignIn();
			LoadProviders();
			FavoritePayment fav = new FavoritePayment(null, Global.Providers[201]);
			fav.Title = "Мой телефон";
			fav.Fields.Account.value = "9031112233";
			fav.FromAmount = Money.Parse("100.00");
			Global.Favorites.AddFavoritesToServer(Progress, Keep, new FavoritePayment[] { fav });
			// Saving on the server gives the favourite a non-zero LocalId, used to look it up
			// below.
			Assert.NotEqual(0, fav.LocalId);

			// Signing in again reloads the favourites from the server into Global.Favorites.
			Global.User.Enter(Progress, Keep);
			FavoritePayment got = (FavoritePayment)Global.Favorites[fav.LocalId];
			Assert.Equal("Мой телефон", got.Title);
			Assert.Equal("9031112233", got.Fields.Account.value);
			Assert.Equal("100.00", got.FromAmount.ToString());

			Global.Favorites.RemoveFavoritesFromServer(Progress, Keep, new FavoritePayment[] { got });
			// Removal drops the favourite locally at once, and a reload from the server shows the
			// list empty too.
			Assert.Null(Global.Favorites[fav.LocalId]);
			Global.Favorites.GetFavoritesFromServer(Progress, Keep);
			Assert.Empty(Global.Favorites);
		}

		/// <summary>
		/// Switches to the user and returns the bills still unpaid for them.
		/// </summary>
		Bill[] BillsOf(string[] user)
		{
			As(user);
			BillList bills = new BillList();
			bills.GetUnpayedBillsFromServer(Progress, Keep);
			return bills.Cast<Bill>().ToArray();
		}

		/// <summary>
		/// Signs in as from and sends to's number a bill with the amount and a fixed comment, and
		/// expects result 0.
		/// </summary>
		void MakeBill(string[] from, string[] to, string amount)
		{
			As(from);
			Bill bill = new Bill();
			bill.Fields.Account.value = to[0];
			bill.ToAmount = Money.Parse(amount);
			bill.Comment = "обед";
			BillList made = new BillList();
			made.Add(bill);
			made.CreateBill(Progress, Keep);
			Assert.Equal(0, last.ResultCode);
		}

		[Fact]
		public void BillGoesToTheOtherUserWhoPaysOrRejectsIt()
		{
			// Two new users, each starting at 100.00.
			string[] a = SignIn(), b = SignIn();
			MakeBill(a, b, "30.00");
			Bill[] got = BillsOf(b);
			Assert.True(BillList.NewUnpayedBillsExist);
			Assert.Equal(a[0], got[0].FromAccount.value);
			Assert.Equal("30.00", got[0].ToAmount.ToString());
			Assert.Equal("обед", got[0].Comment);

			BillList paying = new BillList();
			paying.Add(got[0]);
			paying.PayBillsToServer(Progress, Keep);
			Assert.Equal(BillStatus.OK, got[0].Status);
			// The payer goes from 100.00 to 70.00, and the sender, checked below, from 100.00 to
			// 130.00.
			Assert.Equal("70.00", Global.User.Balance.ToString());
			// Paying the bill clears the flag that loading had set.
			Assert.False(BillList.NewUnpayedBillsExist);
			As(a);
			Global.User.GetBalanceFromServer(Progress, Keep);
			Assert.Equal("130.00", Global.User.Balance.ToString());

			MakeBill(a, b, "10.00");
			BillList rejecting = new BillList();
			rejecting.Add(BillsOf(b)[0]);
			rejecting.RejectBills(Progress, Keep);
			Assert.Equal(0, last.ResultCode);
			// A rejected bill leaves the unpaid list and moves no money, so b stays at 70.00.
			Assert.Empty(BillsOf(b));
			Assert.Equal("70.00", Global.User.Balance.ToString());
		}

		[Fact]
		public void MessageReachesTheOtherUserAndIsRemoved()
		{
			string[] a = SignIn(), b = SignIn();
			As(a);
			UserMessage sent = new UserMessage();
			sent.addressee = b[0];
			sent.text = "Привет";
			UserMessages outbox = new UserMessages();
			outbox.Add(sent);
			// First sends with an empty UserMessages as target and outbox as argument. The
			// server's reply text comes back in last.Message.
			new UserMessages().AddMessageToServer(Progress, Keep, outbox);
			Assert.Equal(0, sent.statusId);
			Assert.NotNull(last.Message);
			Assert.Equal("Пиcьмо отправлено!", last.Message.text);
			// Then the reverse, outbox as target and an empty list as argument, is also answered
			// with 0.
			outbox.AddMessageToServer(Progress, Keep, new UserMessages());
			Assert.Equal(0, last.ResultCode);

			As(b);
			// A balance request from the addressee sets NewMessageExist, and reading the messages
			// clears it.
			Global.User.GetBalanceFromServer(Progress, Keep);
			Assert.True(UserMessages.NewMessageExist);
			UserMessages inbox = new UserMessages();
			inbox.GetMessagesFromServer(Progress, Keep);
			UserMessage got = (UserMessage)inbox.List[0];
			Assert.Equal("Привет", got.text);
			Assert.Equal(a[0], got.sender);
			Assert.True(got.IsNew);
			Assert.False(UserMessages.NewMessageExist);

			inbox.RemoveMessagesFromServer(Progress, Keep, inbox);
			UserMessages after = new UserMessages();
			after.GetMessagesFromServer(Progress, Keep);
			Assert.Empty(after);
		}

		[Fact]
		public void ProvidersOfTheRegionAndContactBanksAreLoaded()
		{
			SignIn();
			ProviderTree tree = new ProviderTree();
			tree.GetServerProviders(Progress, Keep, false);
			Assert.NotNull(tree[301]);
			Assert.Null(tree[302]);
			// Provider 202 comes with parent 100, commission 1.5, a maximum of 30.00 and a
			// ten-digit account mask.
			Assert.Equal(100, tree[202].ParentProvider.id);
			Assert.Equal(1.5f, tree[202].cms);
			Assert.Equal("30.00", tree[202].maxAmount.ToString());
			Assert.Equal(@"\d{10}", tree[202].Fields.Account.mask);

			List<ContactBankItem> items = new List<ContactBankItem>();
			// Level "0" with parent "0" lists the top entries, and each next level takes an id
			// found on the level before.
			tree.GetContactBanks(Progress, Keep, "0", "0", items);
			tree.GetContactBanks(Progress, Keep, "1", items.First(i => i.Name == "Москва").Id, items);
			tree.GetContactBanks(Progress, Keep, "2", items.First(i => i.Name == "Зеленоград").Id, items);
			// After the third call only one id is left, so each call leaves in items the entries
			// of the level it asked for, not those of earlier calls too.
			Assert.Equal(new[] { "1003" }, items.Select(i => i.Id));
		}

		[Fact]
		public void CallbackCallIsCharged()
		{
			SignIn();
			ComutatorService call = new ComutatorService();
			// The callback call is charged 5.00 as a paid payment, leaving 95.00.
			call.CreateCall("9037778899", Progress, Keep);
			Assert.Equal("5.00", call.FromAmount.ToString());
			Assert.Equal(PaymentState.Payed, call.State);
			Assert.Equal("95.00", Global.User.Balance.ToString());
		}
	}
}
