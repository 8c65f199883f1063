using System;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace ZenvaFen.Hashing;


public class ObjectHashing
{
    public static string HashObject(object value)
    {
        // Hashes the object's JSON form, so two objects that serialize the same way get the same
        // hash.
        return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value))));
    }

    /// <summary>
    /// Produces a hash of the supplied string.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static string HashString(string value)
    {
        // The raw digest bytes are written out as hexadecimal text, so every digest keeps its
        // own distinct string.
        return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(value)));
    }
}
