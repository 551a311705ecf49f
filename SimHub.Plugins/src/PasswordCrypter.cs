/*
 * Encrypts and decrypts text with AES, using a key and IV that both methods derive the same way
 * from a fixed passphrase and salt via PBKDF2. Text is converted as UTF-16 bytes, and the
 * ciphertext is carried as Base64.
 */
using System.Security.Cryptography;
using System.Text;
using System.IO;


	namespace SimHub.Plugins
	{
		internal class PasswordCrypter
		{

			public static string Encrypt(string clearText)
			{
				string saltKey = "PASSWORD_KEY_PLACEHOLDER";
				byte[] clearBytes = Encoding.Unicode.GetBytes(clearText); ;
				using (Aes encryptor = Aes.Create())
				{
					Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(saltKey, Encoding.UTF8.GetBytes("SALT_PLACEHOLDER"));
					// The key must be drawn before the IV; both methods take 32 then 16 bytes in
					// the same order so decryption reproduces the same key and IV.
					encryptor.Key = pdb.GetBytes(32);
					encryptor.IV = pdb.GetBytes(16);
					using (MemoryStream ms = new MemoryStream())
					{
						using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateEncryptor(), CryptoStreamMode.Write))
						{
							cs.Write(clearBytes, 0, clearBytes.Length);
							// Closing the CryptoStream flushes the final padded block into the
							// MemoryStream before ToArray reads it.
							cs.Close();
						}
						clearText = System.Convert.ToBase64String(ms.ToArray());
					}
				}
				return clearText;
			}

			public static string Decrypt(string cipherText)
			{
				string saltKey = "PASSWORD_KEY_PLACEHOLDER";
				// Input that is not valid Base64 throws here, before any decryption starts.
				byte[] cipherBytes = System.Convert.FromBase64String(cipherText);
				using (Aes encryptor = Aes.Create())
				{
					Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(saltKey, Encoding.UTF8.GetBytes("SALT_PLACEHOLDER"));
					encryptor.Key = pdb.GetBytes(32);
					encryptor.IV = pdb.GetBytes(16);
					using (MemoryStream ms = new MemoryStream())
					{
						using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateDecryptor(), CryptoStreamMode.Write))
						{
							cs.Write(cipherBytes, 0, cipherBytes.Length);
							cs.Close();
						}
						// Decoding as UTF-16 mirrors Encrypt's Encoding.Unicode; any other
						// encoding would return garbled text.
						cipherText = Encoding.Unicode.GetString(ms.ToArray());
					}
				}
				return cipherText;
			}


		}


	}
