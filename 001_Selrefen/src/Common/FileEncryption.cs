/*
 * Builds a key blob from a two-byte expiry day count followed by raw key bytes, and binds that
 * blob to a user by encrypting it with a lowercased, whitespace-free "name/email" string to form a
 * printable public key. Encrypting a file uses the blob directly. Decrypting first recovers the
 * blob from the public key and the same user details. Both paths strip the two-byte prefix with
 * ExtractKey and pass the remaining bytes as Base64 to Encryption. Key text is shown without '='
 * padding and may carry '-' separators, which CorrectBase64 removes before repadding.
 */
using System;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace Selrefen.Common {
    [Author(Authors.LorraRel)]
    [CreationDate("2/7/2005")]
    public class FileEncryption {

     /// <summary>
     /// Repads and decodes the text, then refuses it unless encoding the bytes back gives the same
     /// unpadded text, so text that decodes but does not encode back to itself is rejected.
     /// </summary>
     private static byte[] KeyFromString(string publicKey) {
         string temp = CorrectBase64(publicKey);
         byte[] publicKeyData = Convert.FromBase64String(temp);
         // Compares against the stripped, repadded text rather than the argument, so '-'
         // separators and dropped padding do not cause a mismatch.
         if (KeyToString(publicKeyData) != FriendlyBase64(temp))throw new Exception("Invalid key.");
         return publicKeyData;
     }

     private static string KeyToString(byte[] privateKey) {
         return FriendlyBase64(Convert.ToBase64String(privateKey));
     }

     /// <summary>
     /// The blob must carry the two-byte prefix, as produced by GeneratePrivateKey; the expiry date
     /// is read but not checked here.
     /// </summary>
     public static void EncryptFile(byte[] privateKey, string fileName, string outFileName) {
         byte[] keyData;
         DateTime expireDate;
         ExtractKey(privateKey, out expireDate, out keyData);
         Encryption.Encrypt(fileName, outFileName, Convert.ToBase64String(keyData)); 
     }

     /// <summary>
     /// The name and email must match, after lowercasing and whitespace removal, those given to
     /// GeneratePublicKey, because they form the key that unlocks the blob.
     /// </summary>
     public static void DecryptFile(string publicKey, string userName, string email, string fileName, string outFileName) {
         byte[] privateKey = RecoverPrivateKey(publicKey, userName, email);
         byte[] keyData;
         DateTime expireDate;
         ExtractKey(privateKey, out expireDate, out keyData);
         Encryption.Decrypt(fileName, outFileName, Convert.ToBase64String(keyData));
     }

     private readonly static DateTime InitialDate = new DateTime(2000, 09, 29);

     public static void ExtractKey(byte[] privateKey, out DateTime expireDate, out byte[] keyData) {
         // Little-endian day count: bytes 0x2C, 0x01 give 0x012C = 300 days after InitialDate;
         // zero means no expiry.
         int expireInt = privateKey[1] << 8 |  privateKey[0];

         if(expireInt == 0) expireDate = DateTime.MaxValue;
         else expireDate = InitialDate + TimeSpan.FromDays(expireInt);

         keyData = new byte[privateKey.Length-2];
         for(int i = 2; i < privateKey.Length; i++) keyData[i-2] = privateKey[i];
     }
     public static byte[] GeneratePrivateKey(string clearPrivateKey, DateTime expireDate) {
         byte[] privateKey = Convert.FromBase64String(CorrectBase64(clearPrivateKey));

         ushort expireShort = 0;
         // Uses the calendar date, so TotalDays is whole. Dates on or before InitialDate leave 0,
         // which ExtractKey reads as never expiring.
         if(expireDate > InitialDate) expireShort = (ushort)(expireDate.Date - InitialDate).TotalDays;

         byte[] result = new byte[privateKey.Length+2];

         result[0] = (byte)(expireShort & 0xff);
         result[1] = (byte)(expireShort >> 8);
         privateKey.CopyTo(result, 2);

         return result;
     }

     /// <summary>
     /// Accepts only letters, digits, '+' and '/', so padding and '-' must already be gone; an
     /// empty string passes.
     /// </summary>
     public static bool IsValidPrivateKey(string clearPrivateKey) {
         foreach(char c in clearPrivateKey) {
             if(!Char.IsLetterOrDigit(c) && c != '+' && c != '/') return false;
         }
         return true;
     }

     public static byte[] RecoverPrivateKey(string publicKey, string userName, string email) {
         return Encryption.Decrypt(
                         KeyFromString(publicKey),
                        KeyForUser(userName, email));
     }

     public static string GeneratePublicKey(byte[] privateKey, string userName, string email) {
         return KeyToString(Encryption.Encrypt(privateKey, KeyForUser(userName, email)));
     }

     public static string FriendlyBase64(string encoded) {
         return encoded.Replace("=", "");
     }

     /// <summary>
     /// Pads by length mod 4 after removing '-': "abcdeA" (mod 2) gets "==", and "abcde" (mod 1)
     /// becomes "abcdeA==".
     /// </summary>
     public static string CorrectBase64(string friendly) {
         friendly = friendly.Replace("-", "");

         int mod = friendly.Length % 4;

         switch(mod) {
             case 0: return friendly;
             case 1: return friendly + "A==";
             case 2: return friendly + "==";
             case 3: return friendly + "=";
         }

         // Every remainder of a non-negative length is handled above, so this is not reached.
         throw new Exception("Unknown result");
     }    


     private static string RemoveWhitespaceAndLower(string s) {
         s = s.ToLower();
         return Regex.Replace(s, @"\s+", "");
     }


     private static string KeyForUser(string username, string email) {
         return String.Format(
             "{0}/{1}", 
             RemoveWhitespaceAndLower(username), 
             RemoveWhitespaceAndLower(email));
     }
 }
}
