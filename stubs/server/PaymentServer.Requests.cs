// Stand-in for the payment server (see PaymentServer.cs): the requests, worked out in memory,
// answered in the form the program's classes read (User, FavoriteList, PaymentList, BillList,
// UserMessages, ProviderTree, ComutatorService).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace IXTADOR.Server
{
	public partial class PaymentServer
	{
		private class Account
		{
			public string Login, Password;
			public decimal Balance;
			public List<XElement> Favorites = new List<XElement>();
			public List<Entry> Ledger = new List<Entry>();
		}

		private class Entry
		{
			public DateTime Time = DateTime.Now;
			public bool Out;
			public string Name, Account;
			public decimal Sum, ToSum;

			public Entry(bool isOut, string name, string account, decimal sum, decimal toSum)
			{
				Out = isOut;
				Name = name;
				Account = account;
				Sum = sum;
				ToSum = toSum;
			}
		}

		private class Bill
		{
			public int Id, State; // 0 unpaid, 1 paid, 2 rejected
			public long Txn;
			public string From, To, Comment;
			public decimal Amount;
			public DateTime Date = DateTime.Now;
		}

		private class Message
		{
			public int Id;
			public string From, To, Text;
			public DateTime Date = DateTime.Now;
			public bool New = true;
		}

		private readonly XElement catalogue;
		private readonly decimal startBalance;
		private readonly Random random = new Random();
		private readonly Dictionary<string, Account> users = new Dictionary<string, Account>();
		private readonly List<Bill> bills = new List<Bill>();
		private readonly List<Message> messages = new List<Message>();
		private int lastId;

		/// <summary>
		/// A request body: plain XML (Register) or prefix + login, '\n', the encrypted XML
		/// </summary>
		private string Handle(string body)
		{
			lock (users)
			{
				Account user = null;
				XElement r;
				int type;
				try
				{
					if (body.StartsWith("<"))
						r = XElement.Parse(body);
					else
					{
						int nl = body.IndexOf('\n');
						foreach (Account a in users.Values)
							if (body.Substring(0, nl).EndsWith(a.Login) && (user == null || a.Login.Length > user.Login.Length))
								user = a;
						r = XElement.Parse(Decrypt(Key(user.Login, user.Password), body.Substring(nl + 1)));
						if ((string)r.Element("terminal-id") != user.Login || Extra(r, "password") != user.Password)
							return Answer(150, "", null);
					}
					type = (int)r.Element("request-type");
				}
				catch (Exception)
				{
					return Answer(150, "", null);
				}
				if (type == 76)
					return Register(Extra(r, "phone"));
				if (user == null)
					return Answer(150, "", null);
				switch (type)
				{
					case 3:
						return Answer(0, "", user);
					case 10:
						return Pay(r, user);
					case 17:
						return Providers(Extra(r, "Full") == "2", user);
					case 27:
						return Banks(Extra(r, "level"), Extra(r, "filter"), user);
					case 30:
						return CreateBill(r, user);
					case 36:
						return Enter(Extra(r, "new-password"), user);
					case 37:
						return RemoveFavorites(r, user);
					case 38:
						return EditFavorites(r, user);
					case 47:
						return UnpaidBills(user);
					case 48:
						return CloseBills(r.Element("bill-list"), true, user);
					case 53:
						return CloseBills(r.Element("b-list"), false, user);
					case 49:
						return SendMessages(r, user);
					case 50:
						return GetMessages(user);
					case 51:
						HashSet<string> ids = new HashSet<string>(r.Element("id-list").Elements("id").Select(e => e.Value));
						messages.RemoveAll(m => m.To == user.Login && ids.Contains(m.Id.ToString()));
						return Answer(0, "", user);
					case 54:
						return Reports((string)r.Element("period"), user);
					case 61:
						return Call((string)r.Element("phone"), user);
				}
				return Answer(202, "", user);
			}
		}

		/// <summary>
		/// result-code first (read by two Read() calls), then the request's part, then the tail
		/// (balance, lk-status: new messages, unpaid bills; rang: payments made) for a known user
		/// </summary>
		private string Answer(int code, string body, Account u)
		{
			StringBuilder sb = new StringBuilder("<response><result-code>" + code + "</result-code>").Append(body);
			if (u != null)
				sb.Append("<bal>" + Money(u.Balance) + "</bal><lk-status>")
					.Append(messages.Exists(m => m.To == u.Login && m.New) ? '1' : '0')
					.Append(bills.Exists(b => b.To == u.Login && b.State == 0) ? '1' : '0')
					.Append("</lk-status><rang>" + u.Ledger.Count(e => e.Out) + "</rang>");
			return sb.Append("</response>").ToString();
		}

		private string Register(string phone)
		{
			if (phone == null || !Regex.IsMatch(phone, @"^\d{10}$"))
				return Answer(303, "", null);
			if (users.ContainsKey(phone))
				return Answer(299, "", null);
			Account a = new Account();
			a.Login = phone;
			a.Password = random.Next(100000, 1000000).ToString();
			a.Balance = startBalance;
			users[phone] = a;
			Out.WriteLine("SMS to " + phone + ": password " + a.Password);
			return Answer(0, "", null);
		}

		private string Enter(string newPassword, Account u)
		{
			if (!string.IsNullOrEmpty(newPassword))
				u.Password = newPassword;
			return Answer(0, "<book-list>" + string.Concat(u.Favorites.Select(Xml)) + "</book-list>", u);
		}

		private string EditFavorites(XElement r, Account u)
		{
			StringBuilder sb = new StringBuilder("<add-list>");
			foreach (XElement item in r.Element("item-list").Elements("item"))
			{
				int id = (int)item.Element("id");
				int i = u.Favorites.FindIndex(f => (int)f.Element("id") == id);
				if (i < 0)
					id = ++lastId;
				XElement fav = new XElement("book-item", new XElement("id", id), item.Element("title"),
					new XElement("prv-id", (string)item.Element("prv")), item.Element("account"), item.Element("amount"), item.Elements("extra"));
				if (i < 0)
					u.Favorites.Add(fav);
				else
					u.Favorites[i] = fav;
				sb.Append("<id>" + id + "</id>");
			}
			return Answer(0, sb.Append("</add-list>").ToString(), u);
		}

		private string RemoveFavorites(XElement r, Account u)
		{
			StringBuilder sb = new StringBuilder();
			foreach (XElement item in r.Element("item-list").Elements("item"))
				if (u.Favorites.RemoveAll(f => (string)f.Element("id") == item.Value) > 0)
					sb.Append("<id>" + item.Value + "</id>");
			return Answer(0, sb.ToString(), u);
		}

		private XElement Provider(int id)
		{
			return catalogue.Descendants("prv").FirstOrDefault(p => (int)p.Attribute("pid") == id);
		}

		/// <summary>
		/// The account has to match the mask of the provider's account field
		/// </summary>
		private bool AccountFits(XElement prv, string account)
		{
			string group = (string)prv.Element("fgrp");
			XElement field = catalogue.Descendants("prvfgrp").Where(g => (string)g.Attribute("id") == group)
				.Elements("field").FirstOrDefault(f => (string)f.Attribute("fn") == "account");
			return field == null || Regex.IsMatch(account ?? "", "^(?:" + (string)field.Attribute("fm") + ")$");
		}

		/// <summary>
		/// What the user pays: a fixed sum, or the amount with the commission (c, in percent)
		/// kept within ma-a / mi-a, as Money.CommissionUp counts it
		/// </summary>
		private static decimal Debit(XElement prv, decimal amount)
		{
			if (prv.Element("sum") != null)
				return Amount(prv.Element("sum").Value);
			decimal fee = amount * Amount((string)prv.Attribute("c") ?? "0") / 100;
			decimal max = Amount((string)prv.Attribute("ma-a") ?? "0"), min = Amount((string)prv.Attribute("mi-a") ?? "0");
			if (max != 0 && fee > max)
				fee = max;
			if (min != 0 && fee < min)
				fee = min;
			return amount == 0 ? 0 : Math.Round(amount + fee, 2);
		}

		private string Pay(XElement r, Account u)
		{
			StringBuilder sb = new StringBuilder();
			foreach (XElement p in r.Descendants("payment"))
			{
				XElement to = p.Element("to");
				XElement prv = Provider((int)to.Element("service-id"));
				string account = (string)to.Element("account-number");
				int code = prv == null ? 130 : AccountFits(prv, account) ? 0 : 4;
				if (code == 0)
				{
					decimal debit = Debit(prv, Amount((string)to.Element("amount")));
					if (debit > u.Balance)
						return Answer(220, "", u);
					u.Balance -= debit;
					u.Ledger.Add(new Entry(true, (string)prv.Attribute("pn"), account, debit,
						prv.Element("sum") != null ? debit : Amount((string)to.Element("amount"))));
				}
				sb.Append("<payment status=\"" + (code == 0 ? 60 : 100) + "\" transaction-number=\"" + (string)p.Element("transaction-number")
					+ "\" result-code=\"" + code + "\" final-status=\"true\" fatal-error=\"" + (code == 0 ? "false" : "true") + "\"/>");
			}
			sb.Append("<configuration-id>" + (string)catalogue.Attribute("config-id") + "</configuration-id>");
			return Answer(0, sb.Append("<extra name=\"BALANCE\">" + Money(u.Balance) + "</extra>").ToString(), u);
		}

		private string Reports(string period, Account u)
		{
			DateTime today = DateTime.Today;
			DateTime from = period == "week" ? today.AddDays(-6) : period == "yesterday" ? today.AddDays(-1) : today;
			DateTime till = period == "yesterday" ? today : today.AddDays(1);
			StringBuilder sb = new StringBuilder("<p-list>");
			foreach (Entry e in u.Ledger)
				if (e.Time >= from && e.Time < till)
					sb.Append(Xml(new XElement("p", new XAttribute("d", e.Out ? "-" : "+"), new XAttribute("t", Date(e.Time)),
						new XAttribute("p", e.Name), new XAttribute("a", e.Account), new XAttribute("s", Money(e.Sum)),
						new XAttribute("rs", Money(e.ToSum)), new XAttribute("st", 60), new XAttribute("e", 0))));
			return Answer(0, sb.Append("</p-list>").ToString(), u);
		}

		/// <summary>
		/// Request 17: the groups, providers and field groups; with Full=2 the providers of
		/// another region are left out
		/// </summary>
		private string Providers(bool ownRegion, Account u)
		{
			XElement list = new XElement("list", catalogue.Elements("prvgrp"), catalogue.Elements("prvfgrp"));
			if (ownRegion)
				list.Descendants("prv").Where(p => p.Attribute("region") != null && (string)p.Attribute("region") != (string)catalogue.Attribute("region")).Remove();
			return Answer(0, string.Concat(list.Elements().Select(Xml)), u);
		}

		/// <summary>
		/// Request 27: level 0 the regions, 1 the cities of region "filter", 2 the banks of city "filter"
		/// </summary>
		private string Banks(string level, string filter, Account u)
		{
			XElement banks = catalogue.Element("banks");
			IEnumerable<XElement> items = level == "0" ? banks.Elements("region")
				: banks.Descendants(level == "1" ? "region" : "city").Where(e => (string)e.Attribute("id") == filter).Elements();
			return Answer(0, "<item-list>" + string.Concat(items.Select(e => Xml(new XElement("item", e.Attribute("id"), e.Attribute("name"))))) + "</item-list>", u);
		}

		private string CreateBill(XElement r, Account u)
		{
			Bill b = new Bill();
			b.To = Extra(r, "to-account");
			if (b.To == null || !users.ContainsKey(b.To))
				return Answer(318, "", u);
			b.Id = ++lastId;
			b.From = u.Login;
			b.Amount = Amount(Extra(r, "amount"));
			b.Comment = Extra(r, "comment") ?? "";
			if (!long.TryParse(Extra(r, "trm-id"), out b.Txn))
				b.Txn = b.Id;
			bills.Add(b);
			if (Extra(r, "ALARM_SMS") == "1")
				Out.WriteLine("SMS to " + b.To + ": bill from " + b.From + " for " + Money(b.Amount));
			return Answer(0, "", u);
		}

		private string UnpaidBills(Account u)
		{
			StringBuilder sb = new StringBuilder("<account-list>");
			foreach (Bill b in bills)
				if (b.To == u.Login && b.State == 0)
					sb.Append("<account><id>" + b.Id + "</id><term-ransaction>" + b.Txn + "</term-ransaction><from><prv>7</prv><trm-id>" + b.From
						+ "</trm-id></from><to><prv>7</prv><trm-id>" + b.To + "</trm-id></to><amount>" + Money(b.Amount) + "</amount><bill-date>"
						+ b.Date.ToString("yyyy-MM-dd HH:mm:ss.f", CultureInfo.InvariantCulture) + "</bill-date><comment>" + SecurityElement.Escape(b.Comment)
						+ "</comment><status>0</status><direct>1</direct></account>");
			return Answer(0, sb.Append("</account-list>").ToString(), u);
		}

		/// <summary>
		/// 48 pays the bills sent to the user (the money goes to who made the bill), 53 rejects
		/// them; status 0 done, 1 no such bill, 2 paid or rejected before
		/// </summary>
		private string CloseBills(XElement list, bool pay, Account u)
		{
			StringBuilder sb = new StringBuilder("<" + list.Name + ">");
			foreach (XElement id in list.Elements("id"))
			{
				Bill b = bills.Find(x => x.Id.ToString() == id.Value && (x.To == u.Login || !pay && x.From == u.Login));
				int status = b == null ? 1 : b.State != 0 ? 2 : 0;
				if (status == 0 && pay)
				{
					if (b.Amount > u.Balance)
						return Answer(220, "", u);
					Account payee = users[b.From];
					u.Balance -= b.Amount;
					payee.Balance += b.Amount;
					u.Ledger.Add(new Entry(true, "Счёт от " + b.From, b.From, b.Amount, b.Amount));
					payee.Ledger.Add(new Entry(false, "Оплата счёта " + u.Login, u.Login, b.Amount, b.Amount));
				}
				if (status == 0)
					b.State = pay ? 1 : 2;
				sb.Append("<bill id=\"" + id.Value + "\" status=\"" + status + "\"/>");
			}
			return Answer(0, sb.Append("</" + list.Name + ">").ToString(), u);
		}

		private string SendMessages(XElement r, Account u)
		{
			StringBuilder sb = new StringBuilder("<msg-list>");
			foreach (XElement msg in r.Element("msg-list").Elements("msg"))
			{
				Message m = new Message();
				m.To = (string)msg.Element("to");
				bool known = m.To != null && users.ContainsKey(m.To);
				if (known)
				{
					m.Id = ++lastId;
					m.From = u.Login;
					m.Text = (string)msg.Element("text");
					messages.Add(m);
				}
				sb.Append(Xml(new XElement("msg", new XAttribute("to", m.To ?? ""), new XAttribute("status", known ? 0 : 318))));
			}
			return Answer(0, sb.Append("</msg-list>").ToString(), u);
		}

		/// <summary>
		/// The user's messages; once fetched they are no longer new
		/// </summary>
		private string GetMessages(Account u)
		{
			StringBuilder sb = new StringBuilder("<msg-list>");
			foreach (Message m in messages)
				if (m.To == u.Login)
				{
					sb.Append(Xml(new XElement("msg", new XAttribute("id", m.Id), new XAttribute("from", m.From),
						new XAttribute("new", m.New ? 1 : 0), new XAttribute("date", Date(m.Date)), m.Text)));
					m.New = false;
				}
			return Answer(0, sb.Append("</msg-list>").ToString(), u);
		}

		/// <summary>
		/// Request 61: the callback call costs the catalogue's callback-sum
		/// </summary>
		private string Call(string phone, Account u)
		{
			decimal sum = Amount((string)catalogue.Attribute("callback-sum"));
			if (sum > u.Balance)
				return Answer(220, "", u);
			u.Balance -= sum;
			u.Ledger.Add(new Entry(true, "Обратный звонок", phone, sum, sum));
			Out.WriteLine("Call: " + u.Login + " with " + phone);
			return Answer(0, "<call txn-id=\"" + ++lastId + "\" sum=\"" + Money(sum) + "\" status=\"60\" error=\"0\"></call>", u);
		}

		private static string Extra(XElement r, string name)
		{
			XElement e = r.Elements("extra").FirstOrDefault(x => (string)x.Attribute("name") == name);
			return e == null ? null : e.Value;
		}

		private static string Xml(XElement e)
		{
			return e.ToString(SaveOptions.DisableFormatting);
		}

		private static string Date(DateTime date)
		{
			return date.ToString("d.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);
		}
	}
}
