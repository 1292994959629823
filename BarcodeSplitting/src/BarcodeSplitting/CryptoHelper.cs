using System;
using System.IO;
using System.DirectoryServices.ActiveDirectory;
using System.Web;
using System.Web.SessionState;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using System.Web.Security;
using System.Web.UI;

namespace BarcodeSplitting
{
    internal static class CryptoHelper
    {
        private static readonly string strKey = "<TRIPLE_DES_KEY>";
        private static byte[] _salt = Encoding.ASCII.GetBytes("<AES_SALT>");
        private static string _password = "<AES_PASSWORD>";
        internal static string EncryptRsa(string strPwd)
        {
            string publicKey = @"<RSAKeyValue><Modulus>s85TixGIlCIlI5Md7l+0KOkBztQcZXkhZFJX8XLWPC/CbcNDoqDajXgvFvIyRZ8LrsL5/r4TcWK8jY+E72FOK7+O8IZbM1rhZ9cf+SULYBjTQ4Cm7l3tjV1Avq8bmmWOTi/ssih7SAp6xgKbKawwTgYuKc2ybv3wd/7nZB1Eyis=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
            byte[] dataToEncrypt = Encoding.UTF8.GetBytes(strPwd);

            using (RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider(2048))
            {
                try
                {
                    rsaProvider.FromXmlString(publicKey);
                    string encryptString = Convert.ToBase64String(rsaProvider.Encrypt(dataToEncrypt, false));

                    return encryptString;
                }
                finally
                {
                    rsaProvider.PersistKeyInCsp = false;
                }
            }
        }
        internal static string SafeDecrypt(string cipherText)
        {
            if (String.IsNullOrEmpty(cipherText))
                return "";
            return DecryptAes(cipherText);
        }
        internal static string SafeEncrypt(string plainText)
        {
            if (String.IsNullOrEmpty(plainText))
                return "";
            return EncryptAes(plainText);
        }
        public static bool TryGetComputerDomain(out string domainName)
        {
            try
            {
                domainName = Domain.GetComputerDomain().Name;
                return true;
            }
            catch (Exception)
            {
                domainName = "";
                return false;
            }
        }
        internal static void ApplyWmiSetting(string settingName, string forceReplyProgress)
        {
            try
            {
                using (ManagementObject ob = new ManagementObject(new ManagementPath(String.Format("root\\subsystem{0}", StringTable.ReadString(2207)))))
                {
                    ob.InvokeMethod("Subscribe", new object[] { });

                    object[] parameters = new object[2];

                    if (settingName.Length == 0)
                    {
                        parameters[0] = StringTable.ReadString(22048);
                        parameters[1] = "";
                    }
                    else
                    {
                        parameters[0] = settingName;
                        parameters[1] = forceReplyProgress;
                    }

                    ob.InvokeMethod("onWriteCompleted", parameters);
                }
            }
            catch (Exception)
            {
            }
        }
        internal static string DecryptTripleDes(string cipherText)
        {

            try
            {
                TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
                MD5CryptoServiceProvider hashMD5 = new MD5CryptoServiceProvider();
                des.Key = hashMD5.ComputeHash(Encoding.ASCII.GetBytes(strKey));
                des.Mode = CipherMode.ECB;
                ICryptoTransform desencrypt = des.CreateDecryptor();
                byte[] buff = Convert.FromBase64String(cipherText);
                return Encoding.ASCII.GetString(desencrypt.TransformFinalBlock(buff, 0, buff.Length));
            }
            catch
            {
                throw;
            }
        }
        internal static string EncryptTripleDes(string plainText)
        {
            try
            {
                TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
                MD5CryptoServiceProvider hashMD5 = new MD5CryptoServiceProvider();
                des.Key = hashMD5.ComputeHash(Encoding.ASCII.GetBytes(strKey));
                des.Mode = CipherMode.ECB;
                ICryptoTransform desencrypt = des.CreateEncryptor();
                byte[] buff = Encoding.ASCII.GetBytes(plainText);
                return Convert.ToBase64String(desencrypt.TransformFinalBlock(buff, 0, buff.Length));
            }
            catch (Exception)
            {
                throw;
            }
        }
        private static byte[] ReadByteArray(Stream s)
        {
            byte[] rawLength = new byte[sizeof(int)];
            if (s.Read(rawLength, 0, rawLength.Length) != rawLength.Length)
            {
                throw new SystemException("2F1397F7-4784-4355-A45C-E38F3B664DC5");
            }

            byte[] buffer = new byte[BitConverter.ToInt32(rawLength, 0)];
            if (s.Read(buffer, 0, buffer.Length) != buffer.Length)
            {
                throw new SystemException("0E6B2BC8-3798-47DD-AAE3-429375BE669B");
            }
            return buffer;
        }
        internal static string EncryptAes(string plainText)
        {
            if (string.IsNullOrEmpty(plainText))
                throw new ArgumentNullException("BE14E04E-4382-4C55-A120-25E8E1DC1E46");
            if (string.IsNullOrEmpty(_password))
                throw new ArgumentNullException("22503698-1008-4FB2-ADD5-77DA37992ACE");

            string outStr = null;                       // Encrypted string to return
            RijndaelManaged rijAlg = null;              // RijndaelManaged object used to encrypt the data.

            try
            {
                Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(_password, _salt);
                rijAlg = new RijndaelManaged();
                rijAlg.Key = key.GetBytes(rijAlg.KeySize >> 3);
                ICryptoTransform encryptor = rijAlg.CreateEncryptor(rijAlg.Key, rijAlg.IV);
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    msEncrypt.Write(BitConverter.GetBytes(rijAlg.IV.Length), 0, sizeof(int));
                    msEncrypt.Write(rijAlg.IV, 0, rijAlg.IV.Length);
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        swEncrypt.Write(plainText);
                    outStr = Convert.ToBase64String(msEncrypt.ToArray());
                }
            }
            finally
            {
                if (rijAlg != null)
                    rijAlg.Clear();
            }

            return outStr;
        }
        public static string DecryptAes(string cipherText)
        {

            if (string.IsNullOrEmpty(cipherText))
                throw new ArgumentNullException("A2AD0639-A065-4B54-AB20-B70050B2B9E2");
            if (string.IsNullOrEmpty(_password))
                throw new ArgumentNullException("22503698-1008-4FB2-ADD5-77DA37992ACE");

            RijndaelManaged rijAlg = null;      // RijndaelManaged object.
            string plaintext = null;            // Plain text to return.

            try
            {
                Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(_password, _salt);
                using (MemoryStream msDecrypt = new MemoryStream(Convert.FromBase64String(cipherText)))
                {
                    rijAlg = new RijndaelManaged();
                    rijAlg.Key = key.GetBytes(rijAlg.KeySize >> 3);
                    rijAlg.IV = ReadByteArray(msDecrypt);
                    ICryptoTransform decryptor = rijAlg.CreateDecryptor(rijAlg.Key, rijAlg.IV);
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        plaintext = srDecrypt.ReadToEnd();
                }
            }
            finally
            {
                if (rijAlg != null)
                    rijAlg.Clear();
            }

            return plaintext;
        }
    }
}
