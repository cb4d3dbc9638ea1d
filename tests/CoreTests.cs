/*
 * Unit tests of the core that need no screens: the request cipher keyed by login and password, the
 * encrypted user store, Money parsing, formatting and commission, gzip inflation, and XML round
 * trips of a field group, a favourite and the payment history. The one test that changes
 * Global.User puts its login and password back in finally, so later tests see the same user.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using IXTADOR.Basics;
using IXTADOR.Core;
using IXTADOR.Net;
using Xunit;

namespace IXTADOR.Tests
{
	public class CoreTests
	{
		static string Hex(byte[] b)
		{
			// Lower-case hex without separators: bytes 0x0a, 0xff give "0aff".
			return BitConverter.ToString(b).Replace("-", "").ToLowerInvariant();
		}

		[Fact]
		public void RequestIsEncryptedWithTheKeyOfLoginAndPassword()
		{
			User user = Global.User;
			string login = user.Login, password = user.Password;
			try
			{
				user.Login = "9031234567";
				user.Password = "secret";
				// 48 hex digits make a 24-byte key, a key size TripleDES accepts; the test pins
				// its value for this login and password.
				Assert.Equal("5ebe2294ecd0e0f0d5a7358a59fe4a49a5bb95cc0bfd55ce", Hex(user.EncryptionKey));

				byte[] plain = Encoding.UTF8.GetBytes("<request>абв</request>");
				// Encrypt returns Base64 text, decoded here back to the cipher bytes.
				byte[] cipher = Convert.FromBase64String(new HTTPConnection().Encrypt(plain));
				// The cipher is made of whole 8-byte TripleDES blocks.
				Assert.Equal(0, cipher.Length % 8);
				TripleDES des = TripleDES.Create();
				des.Key = user.EncryptionKey;
				des.Mode = CipherMode.ECB;
				// Padding is off, so any filler bytes come back with the text; the plain text is
				// 25 bytes ("абв" takes 6 in UTF-8), so 7 filler bytes fill the fourth block, and
				// the trimmed result only matches if they are spaces.
				des.Padding = PaddingMode.None;
				string back = Encoding.UTF8.GetString(des.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length));
				Assert.Equal("<request>абв</request>", back.TrimEnd(' '));
			}
			finally
			{
				user.Login = login;
				user.Password = password;
			}
		}

		[Fact]
		public void UserIsSavedCryptedAndLoadedBack()
		{
			User saved = new User();
			saved.Login = "9037654321";
			saved.Password = "pa55";
			saved.State = User.Status.Registred;
			Storage.Save(saved);
			// The saved file carries the .cr suffix, and the login must not appear in it as plain
			// text.
			Assert.True(File.Exists(saved.StoreFileName + ".cr"));
			Assert.DoesNotContain("9037654321", File.ReadAllText(saved.StoreFileName + ".cr", Encoding.UTF8));

			User loaded = new User();
			// A new, empty User gets back the login, password and state that were saved.
			Storage.Load(loaded);
			Assert.Equal("9037654321", loaded.Login);
			Assert.Equal("pa55", loaded.Password);
			Assert.Equal(User.Status.Registred, loaded.State);
		}

		[Fact]
		public void MoneyReadsAndWritesTheProtocolForm()
		{
			Assert.Equal("1234.05", Money.Parse("1234.05").ToString());
			// A whole number gets two decimals.
			Assert.Equal("100.00", Money.Parse("100").ToString());
			Assert.Equal(12, Money.Parse("12.50").Rub);
			Assert.Equal(50, Money.Parse("12.50").Cop);
			// 2% of 1000 is 20, capped at 15, and a minimum of 30 lifts it again
			Assert.Equal("1015.00", Money.Parse("1000").CommissionUp(2, new Money(15, 0), new Money()).ToString());
			Assert.Equal("1030.00", Money.Parse("1000").CommissionUp(2, new Money(), new Money(30, 0)).ToString());
			// An empty amount stays 0.00: the minimum is not added to nothing.
			Assert.Equal("0.00", new Money().CommissionUp(2, new Money(), new Money(30, 0)).ToString());
			// An empty string is refused with ArgumentException.
			Assert.Throws<ArgumentException>(() => Money.Parse(""));
		}

		[Fact]
		public void NegativeMoneyKeepsItsFraction()
		{
			// The minus belongs to the whole amount, so -0.50 keeps it though its rubles are 0.
			Assert.Equal("-12.50", Money.Parse("-12.50").ToString());
			Assert.Equal("-0.50", Money.Parse("-0.50").ToString());
			Money m = new Money();
			m.Value = -12.5f;
			// A float value of -12.5 goes through Clone and is still written as -12.50.
			Assert.Equal("-12.50", m.Clone().ToString());
		}

		[Fact]
		public void GzipInflatesCodeLengthsRunningOnIntoTheDistances()
		{
			// a dynamic block: "a" ten times; one repeat of zero lengths covers the last literal
			// length and both distance lengths
			byte[] gz = { 0x1f, 0x8b, 0x08, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x03, 0x0d, 0xc1, 0xa1, 0x00, 0x00, 0x00, 0x00,
				0x00, 0x20, 0xd6, 0xfc, 0x25, 0x1a, 0x00, 0x04, 0xf0, 0xcd, 0x11, 0x4c, 0x0a, 0x00, 0x00, 0x00 };
			// Inflate is given the whole gzip stream, from its 0x1f 0x8b magic on, and returns the
			// raw bytes.
			Assert.Equal("aaaaaaaaaa", Encoding.ASCII.GetString(GZIP.Inflate(gz)));
		}

		static string Xml(Action<XmlWriter> write)
		{
			StringWriter sw = new StringWriter();
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.OmitXmlDeclaration = true;
			// Disposing the writer flushes it, so the string is complete before ToString.
			using (XmlWriter w = XmlWriter.Create(sw, settings))
				write(w);
			return sw.ToString();
		}

		static string Extras(FieldGroup group)
		{
			XmlDocument doc = new XmlDocument();
			// ToProtocolXml gives a fragment, so it is wrapped in one root to parse; InnerText
			// undoes the escaping, and getting the text back intact shows that & and < were
			// escaped.
			doc.LoadXml("<r>" + group.ToProtocolXml() + "</r>");
			return doc.DocumentElement.InnerText;
		}

		[Fact]
		public void FieldGroupWritesItsExtrasAsXmlAndReadsBackAnEmptyGroup()
		{
			FieldGroup group = new FieldGroup(10);
			FieldItem field = new FieldItem();
			field.name = "fio";
			field.value = "Tom & <Jerry>";
			group.Add(field);
			// no account field in the group
			Assert.Equal("Tom & <Jerry>", Extras(group));
			group.Account.value = "123";
			// Setting the group's Account value doesn't add it to the extras output.
			Assert.Equal("Tom & <Jerry>", Extras(group));

			string empty = Xml(new FieldGroup(10).WriteXml);
			FieldGroup read = new FieldGroup();
			Thread reading = new Thread(() =>
			{
				XmlReader reader = XmlReader.Create(new StringReader(empty));
				reader.MoveToContent();
				read.ReadXml(reader);
			});
			// ReadXml runs on a background thread and the test waits 5 s for it, so a read that
			// doesn't end fails the test rather than blocking the run.
			reading.IsBackground = true;
			reading.Start();
			Assert.True(reading.Join(5000), "reading " + empty + " does not end");
			// The id of 10 comes back from the empty group's XML.
			Assert.Equal(10, read.id);
			Assert.Empty(read);
		}

		[Fact]
		public void FavoriteIsWrittenAndReadThroughThePaymentType()
		{
			FavoritePayment fav = new FavoritePayment();
			fav.LocalId = 5;
			fav.Title = "Дача";
			PaymentBase written = fav;
			// Written and read through PaymentBase variables, as the test name says.
			string xml = Xml(written.WriteXml);

			PaymentBase read = new FavoritePayment();
			XmlReader reader = XmlReader.Create(new StringReader(xml));
			while (reader.Read())
				read.ReadXml(reader);
			Assert.Equal(5, read.LocalId);
			Assert.Equal("Дача", read.Title);
		}

		[Fact]
		public void PaymentHistoryIsReadBackAsWritten()
		{
			Payment pay = new Payment();
			pay.TransactionId = 123456;
			pay.payDate = new DateTime(2026, 1, 31, 12, 34, 0);
			pay.FromAmount = Money.Parse("10.00");
			PaymentList history = new PaymentList();
			history.Add(pay);
			string xml = Xml(history.WriteXml);

			PaymentList read = new PaymentList();
			XmlReader reader = XmlReader.Create(new StringReader(xml));
			// Unlike the favourite test, the reader is placed on the root element and ReadXml is
			// called once.
			reader.MoveToContent();
			read.ReadXml(reader);
			Payment got = (Payment)Assert.Single(read);
			Assert.Equal(123456, got.TransactionId);
			// The pay date must come back equal to the one written.
			Assert.Equal(pay.payDate, got.payDate);
			Assert.Equal("10.00", got.FromAmount.ToString());
		}
	}
}
