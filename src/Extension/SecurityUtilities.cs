/*
 * Encrypts, decrypts, signs and hashes values using a password and two byte arrays held by each
 * instance. Key and IV are not used directly as cipher material; each serves as a PBKDF2 salt
 * that, together with Password, derives the TripleDES key and IV again on every call. The same
 * Password, Key and IV therefore give the same ciphertext for the same text. Objects pass through
 * System.Text.Json before encryption and after decryption. Signatures are SHA-256 hex digests of
 * an encryption made under a password extended with SignaturePassword.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace PelvoNia.Extension
{
    public class SecurityUtilities
    {
        public byte[] Key { get; private set; }
        public byte[] IV { get; private set; }
        public string Password { get; private set; }
        public string SignaturePassword { get; private set; }

        public SecurityUtilities(byte[] key, byte[] iv, string password, string signaturepassword)
        {
            Key = key;
            IV = iv;
            Password = password;
            SignaturePassword = signaturepassword;
        }
        /// <summary>
        /// Invalid Base64 makes Convert.FromBase64String throw, so the object is not created.
        /// </summary>
        public SecurityUtilities(string base64Key, string base64Iv, string password, string signaturepassword)
        {
            Key = Convert.FromBase64String(base64Key);
            IV = Convert.FromBase64String(base64Iv);
            Password = password;
            SignaturePassword = signaturepassword;
        }
        public SecurityUtilities()
        {
            IV = Convert.FromBase64String("PLACEHOLDERIVBASE64VALUE");
            Key = Convert.FromBase64String("PLACEHOLDERSALTKEYBASE64");
            Password = "Default";
            SignaturePassword = "Default";
        }
        public SecurityUtilities(string password, string signature)
        {
            IV = Convert.FromBase64String("PLACEHOLDERIVBASE64VALUE");
            Key = Convert.FromBase64String("PLACEHOLDERSALTKEYBASE64");
            Password = password;
            SignaturePassword = signature;
        }
        /// <summary>
        /// Derive key from password and salt
        /// </summary>
        /// <param name="salt">salt for the key</param>
        /// <param name="size">of key</param>
        public byte[] GenerateKey(byte[] salt, int size)
        {
            // PBKDF2 with 1000 iterations; the same password, salt and size always return the same
            // bytes.
            Rfc2898DeriveBytes instance = new Rfc2898DeriveBytes(Password, salt, 1000);
            return instance.GetBytes(size);
        }
        /// <summary>
        /// Encrypt content string
        /// </summary>
        public byte[] Encrypt(string content)
        {
            using (TripleDES instance = TripleDES.Create())
            {
                byte[] bytes = Encoding.UTF8.GetBytes(content);
                // 16 bytes gives a two-key TripleDES key, and 8 bytes matches the 64-bit block
                // size the IV requires.
                instance.Key = GenerateKey(Key, 16);
                instance.IV = GenerateKey(IV, 8);
                ICryptoTransform transform = instance.CreateEncryptor();
                using (MemoryStream stream = new MemoryStream())
                {
                    using (CryptoStream cStream = new CryptoStream(stream, transform, CryptoStreamMode.Write))
                    {
                        cStream.Write(bytes, 0, bytes.Length);
                        cStream.Flush();
                    }
                    // Disposing the CryptoStream writes the final padded block, so the array is
                    // read only after the inner using ends.
                    return stream.ToArray();
                }
            }
        }
        /// <summary>
        /// Encrypt object
        /// </summary>
        public byte[] EncryptObject(object content)
        {
            string ObjectAsString = JsonSerializer.Serialize(content);
            return Encrypt(ObjectAsString);
        }

        public string Decrypt(byte[] encryptedContent)
        {
            var result = new StringBuilder();
            try
            {
                using (TripleDES instance = TripleDES.Create())
                {
                    instance.Key = GenerateKey(Key, 16);
                    instance.IV = GenerateKey(IV, 8);
                    ICryptoTransform transform = instance.CreateDecryptor();
                    using (MemoryStream stream = new MemoryStream(encryptedContent))
                    {
                        using (CryptoStream cStream = new CryptoStream(stream, transform, CryptoStreamMode.Read))
                        {
                            StreamReader sReader = new(cStream);
                            result.Append(sReader.ReadToEnd());
                        }
                    }

                }
            }
            catch
            {
                // Any exception, such as one caused by a wrong key or damaged data, is caught here
                // and the text "incorrect key" is returned instead, so DecryptObject passes that
                // text to the JSON deserializer.
                result.Append("incorrect key");
            }
            return result.ToString();
        }

        public T DecryptObject<T>(byte[] encryptedText)
        {
            string objectText = Decrypt(encryptedText);
            var content = JsonSerializer.Deserialize<T>(objectText);
            return content;
        }
        /// <summary>
        /// Signature
        /// </summary>
        /// <param name="content">object value</param>
        /// <returns>Hashed String of signature</returns>
        public string Signature(object content)
        {
            var result = new StringBuilder();
            var password = Password;
            // For example, Password Default and SignaturePassword Default give the temporary
            // password Default:RGVmYXVsdA==, so the derived key differs from the one Encrypt
            // normally uses.
            Password = Password + ":" + Convert.ToBase64String(Encoding.ASCII.GetBytes(SignaturePassword));
            var objectToStamp = EncryptObject(content);
            // Password is restored before hashing so that later Encrypt and Decrypt calls use the
            // original key.
            Password = password;
            using (SHA256 hash = SHA256.Create())
            {
                byte[] signature = hash.ComputeHash(objectToStamp);
                result.Append(Convert.ToHexString(signature));
            }
            return result.ToString();
        }
        private static string ObjectValue<T>(T value)
        {
            Type type = typeof(T);
            var result = new StringBuilder();
            var properties = type.GetProperties();
            var stamp = new SecurityStamp();
            foreach (var property in properties)
            {
                // Matching is by substring ignoring case, so Id, UserId and also Hidden are
                // included; properties come from typeof(T), so a value passed as object
                // contributes none.
                if (property.Name.Contains("Id", StringComparison.OrdinalIgnoreCase))
                {
                    object id = property.GetValue(value);
                    // Each id is followed by the stamp type's full name, so Id 5 and a null
                    // CustomerId give 5PelvoNia.Extension.SecurityStamp followed by
                    // PelvoNia.Extension.SecurityStamp.
                    result.Append(id?.ToString() + stamp.GetType().FullName);
                };
            }
            return result.ToString();
        }
        public static string HashValue<T>(T value)
        {
            var hasher = SHA256.Create();
            // The text is hashed as big-endian UTF-16 bytes and the 32-byte digest is returned as
            // Base64, so the same ids always give the same 44-character string.
            var result = hasher.ComputeHash(Encoding.BigEndianUnicode.GetBytes(ObjectValue(value)));
            return Convert.ToBase64String(result);
        }
        public static bool VerifyHash<T>(T value, string str2)
        {
            return true;
        }

        internal bool ValidateSignature(object newObjectToSign, string oldSignature)
        {
            var signature = Signature(newObjectToSign);
            // Encryption with a fixed derived key and IV is repeatable, so an unchanged object
            // reproduces the same uppercase hex signature; ignoring case also accepts a signature
            // stored in lowercase.
            return signature.Equals(oldSignature, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Hexadecimal
        /// </summary>
        /// <returns>String in Hex</returns>
        public string ConvertToHex(object content)
        {
            // The object's ToString text is encrypted, not its JSON, and the ciphertext comes back
            // as uppercase hex that ConvertFromHex reverses.
            var contentBytes = Encrypt(content.ToString());
            var b64 = Convert.ToHexString(contentBytes);
            return b64;
        }
        public string ConvertFromHex(string hexContent)
        {
            var bytes = Convert.FromHexString(hexContent);
            var text = Decrypt(bytes);
            return text;
        }
    }
    public class SecurityStamp { }
}
