/*
 * Turns strings into hex text and back using one of three byte transforms chosen by a mode:
 * deflate compression, Rijndael with a password-derived 256-bit key, or Triple DES with a
 * password-derived 128-bit key. TextEncode and TextDecode dispatch on the mode. Each Text*Encode
 * method turns the string into bytes (UTF-8 unless another Encoding is passed), transforms them
 * and hex-encodes the result, and each Text*Decode method undoes those steps in reverse order.
 * Both directions must use the same mode, encoding and password. On most paths a failure comes
 * back as null rather than an exception, and caught exceptions are written to Trace.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using ALBELOR;
using System.Diagnostics;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace ALBELOR.Cryptography
{
    /// <summary>
    /// Provides access to various cryptographic methods.
    /// </summary>
    public abstract class CryptoAdapter
    {

        #region Encode/Decode

        /// <summary>
        /// Encrypts the input text according to the encryption mode.
        /// </summary>
        /// <param name="inputtext"></param>
        /// <param name="cryptomode">Represents the encryption mode.</param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static string TextEncode(string inputtext, CryptoModes cryptomode, string password)
        {

            // Flate needs no password and ignores it; the other two modes pass it on to key
            // derivation.
            if (cryptomode == CryptoModes.Flate) return TextFlateEncode(inputtext);
            else if (cryptomode == CryptoModes.Rijndael) return TextRijndaelEncode(inputtext, password);
            else if (cryptomode == CryptoModes.TripleDES) return TextTripleDESEncode(inputtext, password);
            // Any mode other than the three handled ones yields null rather than an exception.
            return null;
        }
        /// <summary>
        /// Decrypts the input text according to the encryption mode.
        /// </summary>
        /// <param name="inputtext"></param>
        /// <param name="cryptomode">Represents the encryption mode.</param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static string TextDecode(string inputtext, CryptoModes cryptomode, string password)
        {

            // Decoding with a different mode or password than the one used to encode returns null
            // or unreadable text rather than the original.
            if (cryptomode == CryptoModes.Flate) return TextFlateDecode(inputtext);
            else if (cryptomode == CryptoModes.Rijndael) return TextRijndaelDecode(inputtext, password);
            else if (cryptomode == CryptoModes.TripleDES) return TextTripleDESDecode(inputtext, password);
            return null;
        }

        #endregion

        #region Flate

        /// <summary>
        /// The overloads without an Encoding use UTF-8 in both directions, so text from one decodes
        /// with its matching one-argument partner.
        /// </summary>
        public static string TextFlateEncode(string inputtext) { return TextFlateEncode(inputtext, Encoding.UTF8); }
        public static string TextFlateDecode(string inputtext) { return TextFlateDecode(inputtext, Encoding.UTF8); }

        public static string TextFlateEncode(string inputtext, Encoding encoding)
        {
            // An empty string gives null rather than an empty hex string, so empty input does not
            // round-trip.
            if (string.IsNullOrEmpty(inputtext) || encoding == null) return null;
            byte[] bytes = encoding.GetBytes(inputtext);
            // FlateEncrypt compresses rather than encrypts, so the result can be reversed without
            // any password.
            byte[] encrypted = FlateEncrypt(bytes);
            // Each byte becomes two lowercase hex digits, so the text is twice the compressed
            // length.
            string returntext = BytesToHexString(encrypted);

            return returntext;
        }
        public static string TextFlateDecode(string inputtext, Encoding encoding)
        {
            if (string.IsNullOrEmpty(inputtext) || encoding == null) return null;
            // Odd-length or non-hex input makes HexStringToBytes return null, which the next check
            // turns into a null result.
            byte[] encrypted = HexStringToBytes(inputtext);
            if (encrypted == null || encrypted.Length == 0) return null;

            // A strict inflation is tried first and a lenient pass only if that fails; see
            // FlateDecrypt.
            byte[] decrypted = FlateDecrypt(encrypted);
            string result = encoding.GetString(decrypted);

            return result;
        }

        #endregion

        #region RijndaelManaged

        public static string TextRijndaelEncode(string inputtext, string password) { return TextRijndaelEncode(inputtext, Encoding.UTF8, password); }
        public static string TextRijndaelDecode(string inputtext, string password) { return TextRijndaelDecode(inputtext, Encoding.UTF8, password); }

        public static string TextRijndaelEncode(string inputtext, Encoding encoding, string password)
        {
            if (string.IsNullOrEmpty(inputtext) || encoding == null) return null;
            byte[] bytes = encoding.GetBytes(inputtext);
            // RijndaelEncrypt returns an empty array if encryption throws, and BytesToHexString
            // turns that empty array into null.
            byte[] encrypted = RijndaelEncrypt(bytes, password);
            string returntext = BytesToHexString(encrypted);

            return returntext;
        }
        public static string TextRijndaelDecode(string inputtext, Encoding encoding, string password)
        {
            if (string.IsNullOrEmpty(inputtext) || encoding == null) return null;
            byte[] encrypted = HexStringToBytes(inputtext);
            if (encrypted == null || encrypted.Length == 0) return null;

            // Null here means decryption threw, typically on a wrong password where the padding
            // check fails.
            byte[] decrypted = RijndaelDecrypt(encrypted, password);
            if (decrypted == null) return null;
            string result = encoding.GetString(decrypted);

            return result;
        }

        /// <summary>
        /// Unlike the Text methods, this pair works on UTF-16 (Encoding.Unicode) bytes and Base64
        /// text, so its output cannot be read by TextRijndaelDecode, and the reverse also holds.
        /// </summary>
        public static string RijndaelEncrypt(string inputtext, string password)
        {
            if (string.IsNullOrEmpty(inputtext)) return null;
            byte[] data = Encoding.Unicode.GetBytes(inputtext);

            if (data == null || data.Length == 0) return null;

            RijndaelManaged Rijn = new RijndaelManaged();
            PasswordDeriveBytes pass = RijndaelKey(password);
            // Key and IV come from one PasswordDeriveBytes stream: the first 32 bytes form the
            // 256-bit key and the next 16 the IV, matching the 128-bit default block size.
            // Decryption must request the same sizes in the same order, or it derives a different
            // key and IV.
            ICryptoTransform encryptor = Rijn.CreateEncryptor(pass.GetBytes(32), pass.GetBytes(16));
            MemoryStream memstream = new MemoryStream();
            CryptoStream crystream = new CryptoStream(memstream, encryptor, CryptoStreamMode.Write);

            string encrypted = null;

            try
            {

                crystream.Write(data, 0, data.Length);
                // FlushFinalBlock adds the PKCS7 padding and writes the last block. For example,
                // 10 UTF-16 bytes (5 characters) pad to one 16-byte block, which becomes 24 Base64
                // characters.
                crystream.FlushFinalBlock();

                byte[] buffer = memstream.ToArray();
                encrypted = Convert.ToBase64String(buffer);

            }
            catch (Exception ex) { Trace.WriteLine(ex); }
            finally
            {
                memstream.Close(); crystream.Close();
            }

            // Null when encryption threw.
            return encrypted;

        }
        private static byte[] RijndaelEncrypt(byte[] inputBytes, string password)
        {
            if (inputBytes == null || inputBytes.Length == 0) return null;

            RijndaelManaged Rijn = new RijndaelManaged();
            PasswordDeriveBytes pass = RijndaelKey(password);
            ICryptoTransform encryptor = Rijn.CreateEncryptor(pass.GetBytes(32), pass.GetBytes(16));
            MemoryStream memstream = new MemoryStream();
            CryptoStream crystream = new CryptoStream(memstream, encryptor, CryptoStreamMode.Write);

            // This is empty rather than null on failure; callers still see failure because
            // BytesToHexString maps an empty array to null.
            byte[] buffer = new byte[0];

            try
            {

                crystream.Write(inputBytes, 0, inputBytes.Length);
                crystream.FlushFinalBlock();

                buffer = memstream.ToArray();

            }
            catch (Exception ex) { Trace.WriteLine(ex); }
            finally
            {
                memstream.Close(); crystream.Close();
            }

            return buffer;

        }

        public static string RijndaelDecrypt(string inputtext, string password)
        {
            if (string.IsNullOrEmpty(inputtext)) return null;
            // Malformed Base64 throws FormatException here, outside the try block, so it reaches
            // the caller instead of turning into null.
            byte[] data = Convert.FromBase64String(inputtext);

            if (data == null || data.Length == 0) return null;

            RijndaelManaged Rijn = new RijndaelManaged();
            PasswordDeriveBytes pass = RijndaelKey(password);
            ICryptoTransform decryptor = Rijn.CreateDecryptor(pass.GetBytes(32), pass.GetBytes(16));
            MemoryStream memstream = new MemoryStream(data);
            CryptoStream crystream = new CryptoStream(memstream, decryptor, CryptoStreamMode.Read);
            // Padding only adds bytes, so the plaintext is never longer than the ciphertext and
            // this buffer is always large enough.
            byte[] buffer = new byte[data.Length];

            string returntext = null;

            try
            {

                // Read may return fewer bytes than asked for, so the loop adds to bcount until the
                // stream reports its end with 0.
                int bcount = 0, read;
                while ((read = crystream.Read(buffer, bcount, buffer.Length - bcount)) > 0) bcount += read;
                // Only the first bcount bytes are decoded; the rest of the buffer is the space
                // freed by padding removal.
                returntext = Encoding.Unicode.GetString(buffer, 0, bcount);

            }
            catch (Exception ex) { Trace.WriteLine(ex); }
            finally
            {
                memstream.Close();
                // After a failed read the final block is still pending, and Close may try it again.
                try { crystream.Close(); } catch (CryptographicException) { }
            }

            // Null when decryption failed, for example on a padding error from a wrong password.
            return returntext;

        }
        private static byte[] RijndaelDecrypt(byte[] inputBytes, string password)
        {
            if (inputBytes == null || inputBytes.Length == 0) return null;

            RijndaelManaged Rijn = new RijndaelManaged();
            PasswordDeriveBytes pass = RijndaelKey(password);
            ICryptoTransform decryptor = Rijn.CreateDecryptor(pass.GetBytes(32), pass.GetBytes(16));
            MemoryStream memstream = new MemoryStream(inputBytes);
            CryptoStream crystream = new CryptoStream(memstream, decryptor, CryptoStreamMode.Read);
            byte[] buffer = new byte[inputBytes.Length];
            
            try
            {

                int bcount = 0, read;
                while ((read = crystream.Read(buffer, bcount, buffer.Length - bcount)) > 0) bcount += read;
                // Trims the buffer to the real plaintext length. For example, 16 ciphertext bytes
                // holding 5 plaintext bytes give bcount 5 and a 5-byte result.
                if (bcount != buffer.Length)
                {
                    byte[] buffer2 = new byte[bcount];
                    System.Array.Copy(buffer, buffer2, bcount);
                    buffer = buffer2;
                }

            }
            catch (Exception ex) { Trace.WriteLine(ex); buffer = null; }
            finally
            {
                memstream.Close();
                // After a failed read the final block is still pending, and Close may try it again.
                try { crystream.Close(); } catch (CryptographicException) { }
            }

            // Null signals failure to TextRijndaelDecode; unlike the encrypt side, failure here is
            // never an empty array.
            return buffer;

        }

        private static PasswordDeriveBytes RijndaelKey(string password)
        {
            // The salt is the ASCII text of the password length, for example "6" for a
            // six-character password. So the same password always yields the same key and IV, and
            // the same plaintext always encrypts to the same ciphertext.
            byte[] saltarray = Encoding.ASCII.GetBytes(password.Length.ToString());
            // PasswordDeriveBytes defaults to SHA-1 with 100 iterations. Each GetBytes call
            // continues where the previous one stopped, which is why the order of the key and IV
            // requests matters.
            PasswordDeriveBytes key = new PasswordDeriveBytes(password, saltarray);
            return key;
        }

        #endregion

        #region TripleDESCryptoServiceProvider

        public static string TextTripleDESEncode(string inputtext, string password) { return TextTripleDESEncode(inputtext, Encoding.UTF8, password); }
        public static string TextTripleDESDecode(string inputtext, string password) { return TextTripleDESDecode(inputtext, Encoding.UTF8, password); }

        public static string TextTripleDESEncode(string inputtext, Encoding encoding, string password)
        {
            if (string.IsNullOrEmpty(inputtext) || encoding == null) return null;
            byte[] bytes = encoding.GetBytes(inputtext);
            byte[] encrypted = TripleDESEncrypt(bytes, password);
            string returntext = BytesToHexString(encrypted);

            return returntext;
        }
        public static string TextTripleDESDecode(string inputtext, Encoding encoding, string password)
        {
            if (string.IsNullOrEmpty(inputtext) || encoding == null) return null;
            byte[] encrypted = HexStringToBytes(inputtext);
            if (encrypted == null || encrypted.Length == 0) return null;

            byte[] decrypted = TripleDESDecrypt(encrypted, password);
            if (decrypted == null) return null;
            string result = encoding.GetString(decrypted);

            return result;
        }

        private static byte[] TripleDESEncrypt(byte[] inputBytes, string password)
        {
            if (inputBytes == null || inputBytes.Length == 0) return null;

            TripleDESCryptoServiceProvider DES = new TripleDESCryptoServiceProvider();
            PasswordDeriveBytes pass = TripleDESKey(password);
            // Takes 16 bytes for a two-key Triple DES key and 8 for the IV, matching the 64-bit
            // block size; TripleDESDecrypt requests the same sizes in the same order.
            ICryptoTransform encryptor = DES.CreateEncryptor(pass.GetBytes(16), pass.GetBytes(8));
            MemoryStream memstream = new MemoryStream();
            CryptoStream crystream = new CryptoStream(memstream, encryptor, CryptoStreamMode.Write);

            byte[] buffer = new byte[0];

            try
            {

                crystream.Write(inputBytes, 0, inputBytes.Length);
                crystream.FlushFinalBlock();

                buffer = memstream.ToArray();

            }
            catch (Exception ex) { Trace.WriteLine(ex); }
            finally
            {
                memstream.Close(); crystream.Close();
            }

            // Empty array on failure, as with the Rijndael byte encryptor.
            return buffer;

        }
        private static byte[] TripleDESDecrypt(byte[] inputBytes, string password)
        {
            if (inputBytes == null || inputBytes.Length == 0) return null;

            TripleDESCryptoServiceProvider DES = new TripleDESCryptoServiceProvider();
            PasswordDeriveBytes pass = TripleDESKey(password);
            ICryptoTransform decryptor = DES.CreateDecryptor(pass.GetBytes(16), pass.GetBytes(8));
            MemoryStream memstream = new MemoryStream(inputBytes);
            CryptoStream crystream = new CryptoStream(memstream, decryptor, CryptoStreamMode.Read);
            // The sizing follows the Rijndael decryptor: padded ciphertext is always at least as
            // long as its plaintext.
            byte[] buffer = new byte[inputBytes.Length];
            
            try
            {

                int bcount = 0, read;
                while ((read = crystream.Read(buffer, bcount, buffer.Length - bcount)) > 0) bcount += read;
                // Removes the tail left by padding removal; for example, 8 ciphertext bytes
                // carrying 3 plaintext bytes shrink to 3.
                if (bcount != buffer.Length)
                {
                    byte[] buffer2 = new byte[bcount];
                    System.Array.Copy(buffer, buffer2, bcount);
                    buffer = buffer2;
                }

            }
            catch (Exception ex) { Trace.WriteLine(ex); buffer = null; }
            finally
            {
                memstream.Close();
                // After a failed read the final block is still pending, and Close may try it again.
                try { crystream.Close(); } catch (CryptographicException) { }
            }

            // Null when decryption threw, which TextTripleDESDecode passes on as null.
            return buffer;

        }

        private static PasswordDeriveBytes TripleDESKey(string password)
        {
            // The derivation is the same as in RijndaelKey, so for a given password both
            // algorithms draw from identical byte streams and differ only in how many bytes they
            // take.
            byte[] saltarray = Encoding.ASCII.GetBytes(password.Length.ToString());
            PasswordDeriveBytes key = new PasswordDeriveBytes(password, saltarray);
            return key;
        }

        #endregion

        #region Byte/HEX Conversion

        internal static string BytesToHexString(byte[] bytes)
        {
            // Empty input yields null, not an empty string.
            if (bytes == null || bytes.Length == 0) return null;
            StringBuilder sb = new StringBuilder();
            // "x2" writes each byte as two lowercase digits; for example, {10, 255} gives "0aff".
            foreach (byte b in bytes) sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
        internal static byte[] HexStringToBytes(string hextext)
        {
            if (string.IsNullOrEmpty(hextext)) return null;
            // Each byte needs exactly two digits, so an odd length is rejected outright.
            if (hextext.Length % 2 != 0) return null;
            byte[] buffer = new byte[hextext.Length / 2];
            for (int c = 0; c < hextext.Length; c += 2)
            {
                // Takes the pair at c and c+1; for example, "0aff" yields "0a" then "ff", stored
                // at indexes 0 and 1.
                string hex = hextext.Substring(c, 2);
                byte value = 0;
                // Any pair that does not parse as hex aborts the whole conversion with null;
                // upper- and lowercase digits are both accepted.
                try { value = byte.Parse(hex, System.Globalization.NumberStyles.HexNumber); }
                catch { return null; }
                buffer[c / 2] = value;
            }
            return buffer;
        }

        #endregion

        #region Compression Streams

        private static byte[] FlateEncrypt(byte[] input)
        {
            MemoryStream ms = new MemoryStream(input);
            MemoryStream os = new MemoryStream();
            // DeflaterOutputStream compresses whatever is written to it and writes the compressed
            // bytes into os.
            DeflaterOutputStream dos = new DeflaterOutputStream(os);
            // WriteTo copies the whole contents of ms into the compressor.
            if (input != null) { ms.WriteTo(dos); }
            else { dos.Write(input, 0, input.Length); }
            // Finish writes the remaining compressed data and the end of the stream without
            // closing os, so its bytes can still be read next.
            dos.Finish();
            return os.ToArray();
        }
        /// <summary>
        /// The lenient pass runs only when the strict one returns null, and it can return partial
        /// output instead of failing.
        /// </summary>
        private static byte[] FlateDecrypt(byte[] input)
        {
            // Try with strict settings
            byte[] result = FlateDecrypt(input, true);
            // Try with lenient settings
            if (result == null) return FlateDecrypt(input, false);
            // Output from strict result
            else return result;
        }
        private static byte[] FlateDecrypt(byte[] input, bool strict)
        {
            MemoryStream ms = new MemoryStream(input);
            InflaterInputStream iis = new InflaterInputStream(ms);
            MemoryStream os = new MemoryStream();
            // Strict mode reads in 4092-byte chunks. Lenient mode reads one byte at a time, so
            // every byte inflated before an error has already been written to os and can be
            // returned from the catch.
            byte[] buffer = new byte[strict ? 4092 : 1];
            try
            {
                int read;
                while ((read = iis.Read(buffer, 0, buffer.Length)) > 0)
                {
                    os.Write(buffer, 0, read);
                }
                iis.Close();
                // MemoryStream.ToArray still works after Close, so closing os before reading it
                // does not lose the data.
                os.Close();
                return os.ToArray();
            }
            catch {
                // Strict decryption fails on any error
                if (strict) return null;
                // Output from lenient result
                else return os.ToArray();
            }
        }

        #endregion

    }
}
