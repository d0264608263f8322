/*
 * Symmetric string encryption using TripleDES in ECB mode with PKCS7 padding, keyed from a
 * built-in constant. Encrypt turns UTF-8 text into Base64 ciphertext and Decrypt reverses it. Both
 * derive the key the same way from strEncType, so a value must be decrypted with the same
 * strEncType that encrypted it.
 */
using System;
using System.Text;
using System.Data;
using System.Security.Cryptography;

namespace Sync
{
    class EncryptionDecryption
    {

        //Encryption and Decryption
        //Encrypt Function - Encrypt the String using TripleDES with an MD5-derived key
        //Decrypt Function - Decrypt the bas64 string
        //*******************************************

        //'Encryption/decryption key
        const string SecurityKey = "SECURITYKEY_HERE";

        /// <summary>
        /// Empty input returns an empty string, and input that is not valid Base64 is returned
        /// unchanged, so plain stored values pass through. A mismatched key or corrupt ciphertext
        /// makes TransformFinalBlock throw CryptographicException to the caller.
        /// </summary>
        public static string Decrypt(string cipherstring, string strEncType)
        {

            //Function to decrypt the string 
            //-----------------------------------
            if (cipherstring.Length > 0)
            {

                bool useHashing = true;
                byte[] keyArray;
                byte[] toEncrypt;

                try
                {
                    toEncrypt = Convert.FromBase64String(cipherstring);
                }
                catch (FormatException)
                {
                    return cipherstring;
                }
                string skkey = SecurityKey;

                if (useHashing)
                {

                    // useHashing is fixed at true, so only strEncType matters. Any value other
                    // than TDS_NOHASH uses the 16-byte MD5 hash of the key string. TDS_NOHASH uses
                    // the key string's UTF-8 bytes directly, which the Key setter accepts only at
                    // a valid TripleDES key size.
                    if (strEncType != "TDS_NOHASH")
                    {

                        try
                        {
                            MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();


                            keyArray = hashmd5.ComputeHash(Encoding.UTF8.GetBytes(skkey));
                            hashmd5.Clear();
                        }
                        catch (Exception e)
                        {
                            TraceWriter.Write(TraceWriter.TraceType.FAILURE, "Caught Decrypt() \n" + e.Message + "\n" + e.StackTrace);
                            // If hashing fails, it falls back to the raw key bytes, and Encrypt
                            // does the same so that both sides still match.
                            keyArray = UTF8Encoding.UTF8.GetBytes(skkey);
                        }


                    }
                    else
                    {
                        keyArray = UTF8Encoding.UTF8.GetBytes(skkey);

                    }

                }
                else
                {

                    keyArray = UTF8Encoding.UTF8.GetBytes(skkey);


                }


                var tdes = new TripleDESCryptoServiceProvider();
                tdes.Key = keyArray;
                // ECB uses no IV, so the key is the only thing Encrypt and Decrypt must share.
                tdes.Mode = CipherMode.ECB;
                tdes.Padding = PaddingMode.PKCS7;

                var cTransform = tdes.CreateDecryptor();
                var resultArray = cTransform.TransformFinalBlock(toEncrypt, 0, toEncrypt.Length);
                tdes.Clear();
                return UTF8Encoding.UTF8.GetString(resultArray);

            }
            else

                return "";

        }

        /// <summary>
        /// Returns the Base64 ciphertext, or an empty string for empty input; the key is derived
        /// exactly as in Decrypt.
        /// </summary>
        public static string Encrypt(string Toencrypt, string strEncType)
        {


            //Function to encrypt the string 
            //-----------------------------------
            if (Toencrypt.Length > 0)
            {


                byte[] keyArray;
                byte[] Arr = UTF8Encoding.UTF8.GetBytes(Toencrypt);
                bool useHashing = true;
                string skkey = SecurityKey;
                if (useHashing)
                {

                    if (strEncType != "TDS_NOHASH")
                    {

                        try
                        {
                            MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();

                            keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(skkey));
                            hashmd5.Clear();
                        }
                        catch (Exception e)
                        {
                            TraceWriter.Write(TraceWriter.TraceType.FAILURE, "Caught Encrypt() \n" + e.Message + "\n" + e.StackTrace);

                            keyArray = UTF8Encoding.UTF8.GetBytes(skkey);
                        }

                    }
                    else
                    {

                        keyArray = UTF8Encoding.UTF8.GetBytes(skkey);
                    }

                }
                else
                {


                    keyArray = UTF8Encoding.UTF8.GetBytes(skkey);
                }


                var tdes = new TripleDESCryptoServiceProvider();
                tdes.Key = keyArray;
                tdes.Mode = CipherMode.ECB;
                tdes.Padding = PaddingMode.PKCS7;
                var cTransform = tdes.CreateEncryptor();

                var resultArray = cTransform.TransformFinalBlock(Arr, 0, Arr.Length);

                tdes.Clear();
                return Convert.ToBase64String(resultArray, 0, resultArray.Length).ToString();


            }
            else
                return "";

        }
    }
}
