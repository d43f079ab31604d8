using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;

[Serializable]
public sealed class KeyValueDictionary : Dictionary<string, string>
{
    protected KeyValueDictionary(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }

    public KeyValueDictionary()
    {
    }
}

/// <summary>
/// Checks a file against an expected hash of its path and size.
/// </summary>
internal sealed class FileIntegrityChecker
{
    public FileIntegrityChecker()
    {
    }

    internal static string VerifyFile(string u, string c)
    {
        string result = StringTable.el(-1100833593);
        string data = u + (new FileInfo(u).Length).ToString(CultureInfo.InvariantCulture) + "Sau1in0Soft";
        data = ComputeSha1Hex(data);
        if (c != data)
        {
            throw new Exception(StringTable.el(-1100833542));
        }
        return result;
    }

    /// <summary>
    /// Calculate SHA1 as a lower-case hex string
    /// </summary>
    /// <param name="p"></param>
    /// <returns></returns>
    private static string ComputeSha1Hex(string p)
    {
        SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
        byte[] pass = Encoding.UTF8.GetBytes(p);
        pass = sha1.ComputeHash(pass);

        StringBuilder s = new StringBuilder();
        foreach (byte b in pass)
            s.Append(b.ToString("X2").ToLower());

        return s.ToString();
    }
}

public static class KeyValueParser
{
    /// <summary>
    /// Convert the given string into a dictionary
    /// </summary>
    /// <param name="values">The values to convert</param>
    /// <param name="isCaseSensitive">True if the dictionary should be case sensitive, false otherwise</param>
    /// <returns>The created dictionary</returns>
    public static KeyValueDictionary ParseKeyValues(string[] values, bool isCaseSensitive)
    {
        string key;
        int sep;
        KeyValueDictionary namesValues = new KeyValueDictionary();

        foreach (String nameValue in values)
        {
            key = String.Empty;
            string value = String.Empty;

            sep = nameValue.IndexOf("=", StringComparison.Ordinal);

            if (sep == -1)
            {
                key = nameValue;
            }
            else
            {
                key = nameValue.Substring(0, sep);
                if (nameValue.Length > sep + 1)
                {
                    value = nameValue.Substring(sep + 1, nameValue.Length - sep - 1);
                }
            }
            if (isCaseSensitive == false)
            {
                key = key.ToLower(CultureInfo.InvariantCulture);
            }
            namesValues[key] = value;
        }
        return namesValues;
    }
}
