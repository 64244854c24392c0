using System;
using System.Security.Cryptography;
using System.Text;

// Encryption of the server envelope: AES-CBC/PKCS7 with key = SHA-256 of the key text, UTF-8 in, Base64 out.
public static class DeEncode {

	public static string EncryptString (string plain, string key, string iv) {
		return AesEncrypt (plain, KeyBytes (key), IVBytes (iv));
	}

	public static string Decrypt (string cipher, string key, string iv) {
		return AesDecrypt (cipher, KeyBytes (key), IVBytes (iv));
	}

	// The Fast pair needs no IV text: the IV is the MD5 of the key.
	public static string EncryptFast (string plain, string key) {
		return AesEncrypt (plain, KeyBytes (key), MD5.HashData (Encoding.UTF8.GetBytes (key)));
	}

	public static string DecryptFast (string cipher, string key) {
		return AesDecrypt (cipher, KeyBytes (key), MD5.HashData (Encoding.UTF8.GetBytes (key)));
	}

	static byte[] KeyBytes (string key) {
		return SHA256.HashData (Encoding.UTF8.GetBytes (key));
	}

	// The IV text's UTF-8 bytes, cut or zero-padded to 16.
	static byte[] IVBytes (string iv) {
		byte[] bytes = new byte[16];
		byte[] text = Encoding.UTF8.GetBytes (iv);
		Array.Copy (text, bytes, Math.Min (text.Length, 16));
		return bytes;
	}

	static string AesEncrypt (string plain, byte[] key, byte[] iv) {
		using (Aes aes = Aes.Create ()) {
			aes.Key = key;
			return Convert.ToBase64String (aes.EncryptCbc (Encoding.UTF8.GetBytes (plain), iv, PaddingMode.PKCS7));
		}
	}

	static string AesDecrypt (string cipher, byte[] key, byte[] iv) {
		using (Aes aes = Aes.Create ()) {
			aes.Key = key;
			return Encoding.UTF8.GetString (aes.DecryptCbc (Convert.FromBase64String (cipher), iv, PaddingMode.PKCS7));
		}
	}
}
