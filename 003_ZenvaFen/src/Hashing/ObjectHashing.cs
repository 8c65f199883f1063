using System;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace ZenvaFen.Hashing;


public class ObjectHashing
{
    private static readonly Lazy<MD5> Hasher = new Lazy<MD5>(() => MD5.Create());

    public static string HashObject(object value)
    {
        // Hashes the object's JSON form, so two objects that serialize the same way get the same
        // hash.
        return Encoding.UTF8.GetString(Hasher.Value.ComputeHash(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value))));
    }

    /// <summary>
    /// Produces a hash of the supplied string.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static string HashString(string value)
    {
        // The raw digest bytes are decoded as UTF-8, so invalid sequences become replacement
        // characters and different inputs can produce the same string.
        return Encoding.UTF8.GetString(Hasher.Value.ComputeHash(Encoding.UTF8.GetBytes(value)));
    }
}
