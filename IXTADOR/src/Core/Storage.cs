/*
 * Saves and loads IXmlStorable objects as XML files, either plain at StoreFileName or
 * TripleDES-encrypted at StoreFileName with ".cr" appended. Load prefers the plain file and falls
 * back to the encrypted one, while Save picks a format from Crypted. An encrypted save deletes the
 * plain file, because a leftover plain file would otherwise win over the encrypted one on the next
 * Load. All failures are logged through Global.Log rather than thrown, so callers cannot tell
 * whether a load or save worked.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Text;


namespace IXTADOR.Core
{
	/// <summary>
	/// Занимается сохранением данных в локальных файлах на диске
	/// </summary>
	public class Storage
	{
		/// <summary>
		/// загружает в storable данные из файла указанного по пути storable.StoreFileName
		/// если файла нет, то пытается зашифрованый загрузить файл с расширением .cr
		/// </summary>
		/// <param name="storable">сущность, которую нужно загрузить или null</param>
		public static void Load(IXmlStorable storable)
		{
			if (storable == null)	return;

			// When neither file exists the storable is left untouched.
			if (File.Exists(storable.StoreFileName))
				LoadNormal(storable);
			else if (File.Exists(storable.StoreFileName + CRYPT_EXT))
				LoadCrypted(storable);
		}

		/// <summary>
		/// сохраняет данные из storable в XML файл по пути storable.StoreFileName
		/// </summary>
		/// <param name="storable">данные для сохранения</param>
		public static void Save(IXmlStorable storable)
		{
			if (storable == null)	return;

			if (storable.Crypted) SaveEncrypted(storable);
			else SaveNormal(storable);
		}

		/// <summary>
		/// Appended to StoreFileName, not substituted for an extension; for example, "data.xml"
		/// becomes "data.xml.cr".
		/// </summary>
		private const string CRYPT_EXT = ".cr";

		/// <summary>
		/// key 
		/// </summary>
		private static readonly byte[] K = 
			{0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d, 0x0e, 0x0f};

		private static void SaveEncrypted(IXmlStorable storable)
		{
			XmlWriter writer					= null;
			CryptoStream csEncrypt			= null;
			FileStream fout						= null;
			TripleDESCryptoServiceProvider tds  = null;
		
			try
			{
				string fileName = storable.StoreFileName + CRYPT_EXT;
			
				// FileMode.Create truncates an existing encrypted file before writing.
				fout			= File.Open(fileName, FileMode.Create);
				tds				= new TripleDESCryptoServiceProvider();
				tds.Key			= K;
				tds.Mode		= CipherMode.ECB;
				tds.Padding		= PaddingMode.PKCS7;
				csEncrypt		= new CryptoStream(fout, tds.CreateEncryptor(), 
					CryptoStreamMode.Write);
				writer			= XmlWriter.Create(csEncrypt);
				storable.WriteXml(writer);

				// удалим старый файл
				if (File.Exists(storable.StoreFileName))
				{
					// A failed delete is only logged, so both files can remain, and Load will then
					// read the plain one.
					try
					{
						File.Delete(storable.StoreFileName);
					}
					catch (Exception e)
					{
						Global.Log(storable, e, e.Message);
					}
				}

			}
			catch (CryptographicException exception)
			{
                Global.Log(storable, exception, "Save. A Cryptographic error occurred: " + exception.Message);
			}
			catch (UnauthorizedAccessException exception)
			{
				Global.Log(storable, exception, "Save. A file access error occurred:" + exception.Message);
			}
			catch (Exception exception)
			{
				Global.Log("[Storage]", exception, "Ошибка при сохранении " + storable.ToString() + " " +
					exception.Message);
			}
			finally
			{
				// Closing order matters: the writer flushes into the crypto stream, the crypto
				// stream then writes its final padded block, and only after that is the file
				// closed.
				if (writer !=null)	try{writer.Close();}catch{}
				if (csEncrypt !=null)	try{csEncrypt.Close();}catch{}
				if (fout !=null)	try{fout.Close();}catch{}
				if (tds !=null)		try{tds.Clear();}catch{}
			}
		}

		private static void SaveNormal(IXmlStorable storable)
		{
			XmlTextWriter writer						= null;
			
			try
			{
				// Writes UTF-8 with two-space indentation and overwrites any existing file.
				writer	= new XmlTextWriter(storable.StoreFileName, Encoding.UTF8);
				writer.Formatting = Formatting.Indented;
				writer.Indentation = 2;
				storable.WriteXml(writer);
				writer.Flush();
			}
			catch (Exception exception)
			{
				Global.Log("[Storage]", exception, "Ошибка при сохранении " + storable.ToString());
			}
			finally
			{
				if (writer != null) writer.Close();
			}
		}

		private static void LoadNormal(IXmlStorable storable)
		{
			FileInfo fileInfo	= null;
			try
			{
				fileInfo = new FileInfo(storable.StoreFileName);
			}
			catch
			{
				return;
			}

			// An empty file is treated as no data, and ReadXml is not called.
			if (fileInfo == null || fileInfo.Length == 0) return; // если пустой файл, то вернуть

			XmlTextReader reader						= null;
			
			try
			{
				reader	= new XmlTextReader(storable.StoreFileName);
				// With no resolver, external references in the file are not fetched, and
				// whitespace nodes are dropped so that ReadXml sees only elements and text.
				reader.XmlResolver = null;
				reader.WhitespaceHandling = WhitespaceHandling.None;
				storable.ReadXml(reader);
			}
			catch (Exception exception)
			{
				Global.Log("[Storage]", exception, "Ошибка при загрузке" + storable.ToString());
			}
			finally
			{
				if (reader != null) reader.Close();
			}
		}

		private static void LoadCrypted(IXmlStorable storable)
		{
			FileStream fin					= null;
			CryptoStream csDecrypt			= null;
			XmlReader reader					= null;
			TripleDESCryptoServiceProvider tds  = null;
		
			try
			{
				// Uses the same key, mode and padding as SaveEncrypted; data written any other way
				// fails to decrypt.
				fin			= File.Open(storable.StoreFileName + CRYPT_EXT, FileMode.Open);
				tds			= new TripleDESCryptoServiceProvider();
				tds.Key		= K;
				tds.Mode	= CipherMode.ECB;
				tds.Padding = PaddingMode.PKCS7;
				csDecrypt	= new CryptoStream(fin, tds.CreateDecryptor(), CryptoStreamMode.Read);

				XmlReaderSettings settings = new XmlReaderSettings();
				settings.Reset();
				reader		= XmlReader.Create(csDecrypt, settings);
				storable.ReadXml(reader);
			}
			catch (CryptographicException exception)
			{
                // A wrong key or corrupted file usually surfaces here as a padding failure and is
                // only logged.
                Global.Log(storable, exception, "Load. A Cryptographic error occurred: " + exception.Message);
			}
			catch (UnauthorizedAccessException exception)
			{
				Global.Log(storable, exception, "Load. A file access error occurred:" + exception.Message);
			}
			catch (Exception exception)
			{
				Global.Log("[Storage]", exception, "Ошибка при загрузке" + storable.ToString());
			}
			finally
			{
				if (fin !=null)			try {fin.Close();} catch {}
				if (csDecrypt !=null)	try{csDecrypt.Close();} catch {}
				if (reader !=null)		try{reader.Close();} catch {}
				if (tds !=null)			try{tds.Clear();} catch {}
			}
		}
	}
}
