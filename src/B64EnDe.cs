using System;
using System.Text;

/// <summary>
/// Base64 of UTF-8 text: the format of DataManager's saved keys and values.
/// </summary>
public static class B64EnDe
{
    public static string Base64Encode(string plainText)
    {
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
    }

    public static string Base64Decode(string base64EncodedData)
    {
        return Encoding.UTF8.GetString(Convert.FromBase64String(base64EncodedData));
    }
}
