/*
 * Derives a repeatable Guid from a string. Its Encoding.Default bytes are MD5-hashed into the 16
 * bytes a Guid needs, using one lazily created hasher shared under a lock.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace ZenvaFen.Hashing;

public class GuidGeneration
{
    private static readonly Lazy<MD5> Hasher = new Lazy<MD5>(() => MD5.Create());
    public static Guid GenerateGuid(string entropy)
    {
        byte[] input = Encoding.Default.GetBytes(entropy);
        lock (Hasher)
        {
            return new Guid(Hasher.Value.ComputeHash(input));
        }
    }
}
