/*
 * Cipher converts strings to and from AES (RijndaelManaged, CBC) ciphertext in Base64. The key
 * material comes either from SystemInfo.deviceUniqueIdentifier or from a caller-supplied password.
 * In both cases the first 16 characters, as ASCII, serve as both the PBKDF2 salt and the IV. The
 * characters from index 17 onward are the PBKDF2 password that yields a 32-byte key. Encryption
 * pads with zeros, while decryption uses no padding and trims trailing '\0' characters, so the
 * overloads must be used in matching pairs with the same source string. DecryptByThread does the
 * device-keyed decryption on a new thread.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using System.Threading;

namespace Cyvanix.AppSteroid.Util
{
    public class Cipher
    {
        public Cipher() { }

        /// <summary>
        /// デバイスごとに固有のキーを使って暗号化
        /// </summary>
        public static string Encrypt(string plainText)
        {
            // 固有キーを生成
            string key = SystemInfo.deviceUniqueIdentifier.Substring(0, 16);
            // The character at index 16 is not used. The identifier must be at least 17 characters
            // long, or Substring throws ArgumentOutOfRangeException. ASCII gives one byte per
            // character, so the 16 key characters give the 16-byte IV that matches the 128-bit
            // block.
            string hash = SystemInfo.deviceUniqueIdentifier.Substring(17);

            byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
            // 256 / 8 is 32 bytes, so the derived key is 256 bits.
            byte[] hashBytes = new Rfc2898DeriveBytes(hash, Encoding.ASCII.GetBytes(key)).GetBytes(256 / 8);

            // 暗号化クラスの作成
            // AESのインスタンス
            RijndaelManaged rijndael = new RijndaelManaged();
            rijndael.Mode = CipherMode.CBC;
            // With zero padding, a 5-byte plaintext becomes one 16-byte block ending in 11 zero
            // bytes. Decrypt relies on this and strips trailing zeros.
            rijndael.Padding = PaddingMode.Zeros;
            // 対称暗号化アルゴリズムのインスタンス作成
            // AESの初期化ベクタはキーと同じにしたいため
            ICryptoTransform transform = rijndael.CreateEncryptor(hashBytes, Encoding.ASCII.GetBytes(key));

            // 暗号化データの一時保存先
            MemoryStream mStream = new MemoryStream();
            // 暗号化ストリームモードで初期化
            CryptoStream encryptStream = new CryptoStream(mStream, transform, CryptoStreamMode.Write);
            encryptStream.Write(plainBytes, 0, plainBytes.Length);
            // FlushFinalBlock writes the final padded block into mStream. Without it, ToArray
            // would miss the last block.
            encryptStream.FlushFinalBlock();
            // 書き込んだ暗号化されたデータを取得
            byte[] encryptBytes = mStream.ToArray();
            encryptStream.Close();
            mStream.Close();

            // base64化
            return Convert.ToBase64String(encryptBytes);
        }


        /// <summary>
        /// 任意のキーを使って暗号化
        /// </summary>
        public static string Encrypt(string plainText, string password)
        {
            // 固有キーを生成
            string key = password.Substring(0, 16);
            // The password has the same length rule as the device identifier: at least 17
            // characters, with the character at index 16 ignored.
            string hash = password.Substring(17);

            byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
            byte[] hashBytes = new Rfc2898DeriveBytes(hash, Encoding.ASCII.GetBytes(key)).GetBytes(256 / 8);

            // 暗号化クラスの作成
            // AESのインスタンス
            RijndaelManaged rijndael = new RijndaelManaged();
            rijndael.Mode = CipherMode.CBC;
            rijndael.Padding = PaddingMode.Zeros;
            // 対称暗号化アルゴリズムのインスタンス作成
            // AESの初期化ベクタはキーと同じにしたいため
            ICryptoTransform transform = rijndael.CreateEncryptor(hashBytes, Encoding.ASCII.GetBytes(key));

            // 暗号化データの一時保存先
            MemoryStream mStream = new MemoryStream();
            // 暗号化ストリームモードで初期化
            CryptoStream encryptStream = new CryptoStream(mStream, transform, CryptoStreamMode.Write);
            encryptStream.Write(plainBytes, 0, plainBytes.Length);
            encryptStream.FlushFinalBlock();
            // 書き込んだ暗号化されたデータを取得
            byte[] encryptBytes = mStream.ToArray();
            encryptStream.Close();
            mStream.Close();

            // base64化
            return Convert.ToBase64String(encryptBytes);
        }

        /// <summary>
        /// 暗号化された文字列を復号
        /// </summary>
        public static string Decrypt(string encryptedText)
        {
            // 固有キーを生成
            string key = SystemInfo.deviceUniqueIdentifier.Substring(0, 16);
            string hash = SystemInfo.deviceUniqueIdentifier.Substring(17);

            // 復号処理
            byte[] encryptBytes = Convert.FromBase64String(encryptedText);
            byte[] hashBytes = new Rfc2898DeriveBytes(hash, Encoding.ASCII.GetBytes(key)).GetBytes(256 / 8);

            // 暗号化クラスの作成
            // AESのインスタンス
            RijndaelManaged rijndael = new RijndaelManaged();
            rijndael.Mode = CipherMode.CBC;
            // No padding is removed here because Encrypt's zero padding cannot be told apart from
            // data. The zeros are trimmed from the decoded string instead.
            rijndael.Padding = PaddingMode.None;
            ICryptoTransform transform = rijndael.CreateDecryptor(hashBytes, Encoding.ASCII.GetBytes(key));

            MemoryStream mStream = new MemoryStream(encryptBytes);
            CryptoStream decryptStream = new CryptoStream(mStream, transform, CryptoStreamMode.Read);
            byte[] buffer = new byte[encryptBytes.Length];
            // A single Read into a buffer the size of the ciphertext is enough room, since
            // unpadded plaintext is never longer than the ciphertext.
            int size = decryptStream.Read(buffer, 0, buffer.Length);
            mStream.Close();
            decryptStream.Close();

            // Example: a decrypted block "abc" followed by 13 zero bytes becomes "abc". A
            // plaintext that really ended in '\0' characters loses them too.
            return Encoding.UTF8.GetString(buffer, 0, size).TrimEnd(("\0").ToCharArray());
        }

        /// <summary>
        /// 暗号化された文字列を復号
        /// </summary>
        public static string Decrypt(string encryptedText, string password)
        {
            string key = password.Substring(0, 16);
            string hash = password.Substring(17);

            // 復号処理
            byte[] encryptBytes = Convert.FromBase64String(encryptedText);
            byte[] hashBytes = new Rfc2898DeriveBytes(hash, Encoding.ASCII.GetBytes(key)).GetBytes(256 / 8);

            // 暗号化クラスの作成
            // AESのインスタンス
            RijndaelManaged rijndael = new RijndaelManaged();
            rijndael.Mode = CipherMode.CBC;
            rijndael.Padding = PaddingMode.None;
            ICryptoTransform transform = rijndael.CreateDecryptor(hashBytes, Encoding.ASCII.GetBytes(key));

            MemoryStream mStream = new MemoryStream(encryptBytes);
            CryptoStream decryptStream = new CryptoStream(mStream, transform, CryptoStreamMode.Read);
            byte[] buffer = new byte[encryptBytes.Length];
            int size = decryptStream.Read(buffer, 0, buffer.Length);
            mStream.Close();
            decryptStream.Close();

            return Encoding.UTF8.GetString(buffer, 0, size).TrimEnd(("\0").ToCharArray());
        }

        /// <summary>
        /// The key strings are read from SystemInfo on the calling thread, and the worker thread
        /// only uses the captured copies. The method returns as soon as the thread starts, without
        /// joining it.
        /// </summary>
        public static void DecryptByThread(string encryptedText, Action<string> callback)
        {
            // 固有キーを生成
            string key = SystemInfo.deviceUniqueIdentifier.Substring(0, 16);
            string hash = SystemInfo.deviceUniqueIdentifier.Substring(17);


            ThreadStart thr = new ThreadStart(() =>
            {
                // 復号処理
                byte[] encryptBytes = Convert.FromBase64String(encryptedText);
                byte[] hashBytes = new Rfc2898DeriveBytes(hash, Encoding.ASCII.GetBytes(key)).GetBytes(256 / 8);

                // 暗号化クラスの作成
                // AESのインスタンス
                RijndaelManaged rijndael = new RijndaelManaged();
                rijndael.Mode = CipherMode.CBC;
                rijndael.Padding = PaddingMode.None;
                ICryptoTransform transform = rijndael.CreateDecryptor(hashBytes, Encoding.ASCII.GetBytes(key));

                MemoryStream mStream = new MemoryStream(encryptBytes);
                CryptoStream decryptStream = new CryptoStream(mStream, transform, CryptoStreamMode.Read);
                byte[] buffer = new byte[encryptBytes.Length];
                int size = decryptStream.Read(buffer, 0, buffer.Length);
                mStream.Close();
                decryptStream.Close();

                string str = Encoding.UTF8.GetString(buffer, 0, size).TrimEnd(("\0").ToCharArray());

                // The result and the callback go to FAS.Instance.SetCallbackStringDictionary
                // rather than being invoked on the worker thread.
                FAS.Instance.SetCallbackStringDictionary(callback, str);
            });
            Thread thread = new Thread(thr);
            thread.Start();
        }
    }
}
