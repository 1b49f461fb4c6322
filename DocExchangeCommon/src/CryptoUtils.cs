using System;
using System.Collections;
using System.Text;
using System.Security.Cryptography;
using System.Security.AccessControl;
using System.Security.Principal;

namespace DocExchange.Common
{
    public class CryptoUtils
    {
        //
        // Salt value is introduced here for an application-specific signing
        // coercion. Note that this salt must be shared between the client and
        // server sides.
        //
        private const String SaltValue1 = "SALT_VALUE_1_PLACEHOLDER";
        private const String SaltValue2 = "SALT_VALUE_2_PLACEHOLDER"; 


        private const int ClientKeySize = 2048;

        public static String GenerateAuth(String username, String password)
        {
            var coercionFormat = String.Format("{0} {1} {2}", username, password, SaltValue1);

            var digest = SHA1Utils.GetHash(coercionFormat);

            return SHA1Utils.GetHash(String.Format("{0}{1}", SaltValue2, digest));
        }

        //
        // RSA is asymmetric, so encryption with the "public" key can only be
        // decrypted with the "private" key.
        //
        // This can also "sign" the data, as described in HashAndSignBytes and
        // VerifySignedHash methods.
        //

        public static void GenerateKeys(out String publicKey, out String privateKey)
        {
            try
            {
                var cspParams = new CspParameters();

                //
                // 1 == RSA store code
                //
                cspParams.ProviderType = 1;

                cspParams.Flags = CspProviderFlags.UseArchivableKey;

                cspParams.KeyNumber = (int)KeyNumber.Exchange;

                var rsaProvider = new RSACryptoServiceProvider(ClientKeySize, cspParams);

                publicKey = rsaProvider.ToXmlString(false);
                privateKey = rsaProvider.ToXmlString(true);
            }
            catch (CryptographicException ex)
            {
                throw ex;
            }
        }

        /// <summary>    
        /// Создание подписи    
        /// </summary>    
        /// <param name="data">строка для подписывания</param>    
        /// <param name="xmlKey">приватный ключ в формате xml</param>    
        /// <returns></returns>    
        public static String SignString(string data, string xmlKey)
        {
            try
            {
                var rsaProvider = new RSACryptoServiceProvider(ClientKeySize);
                rsaProvider.FromXmlString(xmlKey);
                return SignString(data, rsaProvider);
            }
            catch (CryptographicException ex)
            {
                throw ex;
            }
        }

        /// <summary>    
        /// Создание подписи    
        /// </summary>    
        /// <param name="data">строка для подписывания</param>    
        /// <param name="rsaCryptoServiceProvider">CSP на основе приватного ключа</param>    
        /// <returns></returns>    
        public static String SignString(string data, RSACryptoServiceProvider rsaCryptoServiceProvider)
        {
            try
            {
                var digest = Encoding.UTF8.GetBytes(data);

                var digestSigned = HashAndSignBytes(digest, rsaCryptoServiceProvider);

                //
                // Compose the string
                //
                return Convert.ToBase64String(digestSigned);
            }
            catch (CryptographicException ex)
            {
                throw ex;
            }
        }
        private static byte[] HashAndSignBytes(byte[] DataToSign, RSACryptoServiceProvider rsaCryptoServiceProvider)
        {
            try
            {
                // Hash and sign the data. Pass a new instance of SHA1CryptoServiceProvider
                // to specify the use of SHA1 for hashing.
                return rsaCryptoServiceProvider.SignData(DataToSign, new SHA1CryptoServiceProvider());
            }
            catch (CryptographicException e)
            {
                Console.WriteLine(e.Message);
                throw;
            }
        }

        public static bool VerifySignedHash(string data, string sign, string xmlKey)
        {
            try
            {
                // The array to store the signed message in bytes.
                byte[] SignedBytes;
                //
                // Read message contents
                //
                var messageBytes = Encoding.UTF8.GetBytes(data);

                //
                // Read signed signature
                //
                SignedBytes = Convert.FromBase64String(sign);

                //
                // Note that the signature is validated against the sender's
                // public key, i.e., we have to ensure that the public key we have
                // on our side corresponds to the private key, used by the sender
                // application.
                //
                var rsaProvider = new RSACryptoServiceProvider(ClientKeySize);
                rsaProvider.FromXmlString(xmlKey);

                return rsaProvider.VerifyData(messageBytes, new SHA1CryptoServiceProvider(), SignedBytes);
            }
            catch (CryptographicException e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
        }

        /// <summary>    
        /// Шифрование строки    
        /// </summary>    
        /// <param name="inputString">строка для шифрования</param>    
        /// <param name="xmlKey">публичный ключ XML</param>    
        /// <returns></returns>    
        public static string EncryptString(string inputString, string xmlKey)
        {
            try
            {
                var rsaProvider = new RSACryptoServiceProvider(ClientKeySize);
                rsaProvider.FromXmlString(xmlKey);
                return EncryptString(inputString, rsaProvider);
            }
            catch (CryptographicException ex)
            {
                throw ex;
            }
        }

        /// <summary>    
        /// Шифрование строки    
        /// </summary>    
        /// <param name="inputString">строка для шифрования</param>    
        /// <param name="rsaCryptoServiceProvider">публичный ключ CSP </param>    
        /// <returns></returns>    
        public static string EncryptString(string inputString, RSACryptoServiceProvider rsaCryptoServiceProvider)
        {
            try
            {
                int dwKeySize = 256;
                
                var encoding = Encoding.UTF32;
                var arrRaw = encoding.GetBytes(inputString);

                // For standard 2048-bit key, the size will be 256 bytes - 42 (padding) = 214

                //
                // Padding is added for getting different ciphertexts on
                // the same plaintext.
                //
                int maxLength = dwKeySize - 42 /*OAEP padding*/;

                var inputLenth = arrRaw.Length;

                var numCipherBlocks = inputLenth/ maxLength;

                StringBuilder stringToSend = new StringBuilder();

                for (var currentBlock = 0; !(currentBlock > numCipherBlocks); currentBlock++)
                {
                    var subBuffer = new byte[((inputLenth - (maxLength * currentBlock)) > maxLength) ? maxLength : inputLenth - (maxLength * currentBlock)];
                    Buffer.BlockCopy(arrRaw, maxLength * currentBlock, subBuffer, 0, subBuffer.Length);

                    var encryptedBytes = rsaCryptoServiceProvider.Encrypt(subBuffer, true /*OAEP padding*/);

                    Array.Reverse(encryptedBytes);

                    stringToSend.Append(Convert.ToBase64String(encryptedBytes));
                }

                return stringToSend.ToString();

            }
            catch (CryptographicException ex)
            {
                throw ex;
            }
        }

        /// <summary>    
        /// Расшифровка строки    
        /// </summary>    
        /// <param name="inputString">входная строка</param>    
        /// <param name="xmlKey">закрытый ключ в xml-формате</param>    
        /// <returns></returns>    
        public static string DecryptString(string inputString, string xmlKey)
        {
            try
            {
                var rsaProvider = new RSACryptoServiceProvider(ClientKeySize);
                rsaProvider.FromXmlString(xmlKey);

                return DecryptString(inputString, rsaProvider);
            }
            catch (CryptographicException ex)
            {
                throw ex;
            }
        }

        public static string DecryptString(string inputString, RSACryptoServiceProvider rsaCryptoServiceProvider)
        {
            try
            {
                //  specific to 2048-block size
                const int blockSize = 344;

                var numBlocks = inputString.Length / blockSize;

                var tmpByteArray = new ArrayList();

                for (var i = 0; i < numBlocks; i++)
                {
                    var plainTextData = Convert.FromBase64String(inputString.Substring(blockSize * i, blockSize));

                    Array.Reverse(plainTextData);

                    tmpByteArray.AddRange(rsaCryptoServiceProvider.Decrypt(plainTextData, true /*DO OAEP padding here */));
                }

                return Encoding.UTF32.GetString((byte[])tmpByteArray.ToArray(typeof(byte)));                

            }
            catch (CryptographicException ex)
            {
                //
                // Padding issue might occur here, when a different
                // padding has been used for encryption.
                //
                throw ex;
            }
        }

        public static string GetPublicFromPrivate(string xmlKey)
        {
            try
            {
                var rsaProvider = new RSACryptoServiceProvider(ClientKeySize);
                rsaProvider.FromXmlString(xmlKey);

                return rsaProvider.ToXmlString(false);

            }
            catch (CryptographicException ex)
            {
                throw new CryptographicException("Не удалось получить публичный ключ по приватному ключу", ex);
            }
        }
    }
}
