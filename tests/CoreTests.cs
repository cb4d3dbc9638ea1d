using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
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
				Assert.Equal("5ebe2294ecd0e0f0d5a7358a59fe4a49a5bb95cc0bfd55ce", Hex(user.EncryptionKey));

				byte[] plain = Encoding.UTF8.GetBytes("<request>абв</request>");
				byte[] cipher = Convert.FromBase64String(new HTTPConnection().Encrypt(plain));
				Assert.Equal(0, cipher.Length % 8);
				TripleDES des = TripleDES.Create();
				des.Key = user.EncryptionKey;
				des.Mode = CipherMode.ECB;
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
			Assert.True(File.Exists(saved.StoreFileName + ".cr"));
			Assert.DoesNotContain("9037654321", File.ReadAllText(saved.StoreFileName + ".cr", Encoding.UTF8));

			User loaded = new User();
			Storage.Load(loaded);
			Assert.Equal("9037654321", loaded.Login);
			Assert.Equal("pa55", loaded.Password);
			Assert.Equal(User.Status.Registred, loaded.State);
		}

		[Fact]
		public void MoneyReadsAndWritesTheProtocolForm()
		{
			Assert.Equal("1234.05", Money.Parse("1234.05").ToString());
			Assert.Equal("100.00", Money.Parse("100").ToString());
			Assert.Equal(12, Money.Parse("12.50").Rub);
			Assert.Equal(50, Money.Parse("12.50").Cop);
			// 2% of 1000 is 20, capped at 15, and a minimum of 30 lifts it again
			Assert.Equal("1015.00", Money.Parse("1000").ComissionUp(2, new Money(15, 0), new Money()).ToString());
			Assert.Equal("1030.00", Money.Parse("1000").ComissionUp(2, new Money(), new Money(30, 0)).ToString());
			Assert.Equal("0.00", new Money().ComissionUp(2, new Money(), new Money(30, 0)).ToString());
			Assert.Throws<ArgumentException>(() => Money.Parse(""));
		}
	}
}
