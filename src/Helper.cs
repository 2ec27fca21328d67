/*
 * Provides XML round-tripping for any type through extension methods, plus symmetric string
 * encryption. Serialize and Deserialize run XmlSerializer over strings. Encrypt and Decrypt derive
 * the same Triple DES key from the hash field, so text encrypted by one decrypts only with the
 * same hash value in the other.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

public static class Helper
{
    private static string hash = "YOUR_ENCRYPTION_KEY";

    public static string Serialize<T>(this T toSerialize)
    {
        XmlSerializer     xmlSerializer = new XmlSerializer(typeof(T));
        StringWriter      textWriter    = new StringWriter();
        xmlSerializer.Serialize(textWriter, toSerialize);

        return textWriter.ToString();
    }

    public static T Deserialize<T>(this string toDeserialize)
    {
        XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
        StringReader  textReader    = new StringReader(toDeserialize);
        // With DTD processing prohibited and no resolver, input containing a DOCTYPE throws
        // instead of being parsed, and no external resources are fetched.
        XmlReaderSettings settings  = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
        using (XmlReader xmlReader = XmlReader.Create(textReader, settings))
        {
            return (T)xmlSerializer.Deserialize(xmlReader);
        }
    }

    public static string Encrypt(string input)
    {
        byte[] inputArray = UTF8Encoding.UTF8.GetBytes(input);
        using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
        {
            // MD5 of the UTF-8 key text gives 16 bytes, which Triple DES accepts as a two-part
            // key.
            byte[]                          keyArray = md5.ComputeHash(UTF8Encoding.UTF8.GetBytes( hash ));
            TripleDESCryptoServiceProvider tripleDES = new TripleDESCryptoServiceProvider()
            {
                Key = keyArray, Mode = CipherMode.ECB, Padding = PaddingMode.PKCS7
            };
            using (tripleDES)
            {
                ICryptoTransform cTransform = tripleDES.CreateEncryptor();
                // PKCS7 fills the input to whole 8-byte blocks and always adds at least one byte:
                // 5 input bytes become 8 and 8 become 16, giving Base64 output of 12 and 24
                // characters.
                byte[]           resultArray = cTransform.TransformFinalBlock(inputArray, 0, inputArray.Length);
                return System.Convert.ToBase64String(resultArray, 0, resultArray.Length);
            }
        }
    }
 
    public static string Decrypt(string input)
    {
        // Throws FormatException if input is not valid Base64.
        byte[] inputArray = System.Convert.FromBase64String( input );
        using( MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider() )
        {
            byte[] keyArray = md5.ComputeHash(UTF8Encoding.UTF8.GetBytes( hash ) );
            TripleDESCryptoServiceProvider tripleDES = new TripleDESCryptoServiceProvider()
                                                       {
                                                           Key = keyArray, Mode = CipherMode.ECB, Padding = PaddingMode.PKCS7
                                                       };
            using( tripleDES )
            {
                ICryptoTransform cTransform  = tripleDES.CreateDecryptor();
                byte[]           resultArray = cTransform.TransformFinalBlock( inputArray, 0, inputArray.Length );

                return UTF8Encoding.UTF8.GetString( resultArray );
            }
        }
    }
}
