/*
 * Gathers the application's security helpers into static methods on Security. These cover
 * time-based PINs built with HMAC-SHA1 from a Base32 secret, bcrypt, SHA-256 and MD5 hashing, and
 * password generation and checking driven by one packed integer setting. They also cover AES-CBC
 * encryption whose hex output starts with an HMAC-SHA512 tag. The cookie helpers rest on that
 * encryption: with the fixed default IV and unchanged key settings, encrypting a cookie name gives
 * the same text each time, so its first 12 hex characters act as the stored cookie key, while
 * values are encrypted on set and decrypted on read. Digest nonces sit in the shared
 * DigestSessions list, locked by the two methods that touch it. The remaining methods read the
 * current request through SessionAccess.CurrentContext to build configured URLs, resource paths,
 * client ids and timestamp ids.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using ZenvaFen.Extensions;
using ZenvaFen.Integration;
using ZenvaFen.Session;
using static ZenvaFen.UtilityMethods;

namespace ZenvaFen.Security
{
    using Settings = ZenvaFen.Settings.Settings;

    /// <summary>
    /// Every member is static, so the class is used without an instance; the only mutable shared
    /// state is DigestSessions and the public VectorConstString.
    /// </summary>
    public class Security
    {
        /// <summary>
        /// Numbering starts at 1, so a field left at its default of 0 matches no named scope.
        /// </summary>
        public enum AccessScope
        {
            None = 1,
            Single = 2,
            Multi = 3,
            Admin = 4
        }

        /// <summary>
        /// Like AccessScope, starts at 1 so the default value 0 is not a named level.
        /// </summary>
        public enum AccessLevel
        {
            NoAccess = 1,
            ReadAccess = 2,
            WriteAccess = 3,
            ReadWriteAccess = 4
        }

        /// <summary>
        /// Values are not contiguous: 5, 6, 7 and 14 are absent here and appear only in
        /// RestrictedPermissions, and the gaps must stay free if the two enums are to keep matching
        /// by number.
        /// </summary>
        public enum Permission
        {
            Unknown = 0,
            School = 1,
            Student = 2,
            Teacher = 3,
            Subject = 4,
            Timetable = 8,
            Room = 9,
            Day = 10,
            Line = 11,
            Period = 12,
            Class = 13,

            ImportFiles = 15,
            Users = 16,
            Permissions = 17,
            Contacts = 18,
            DailyOrganiser = 19,
            ScheduledTasks = 20,
            Integration = 21,

            EmailSettings = 22,

            Messaging = 23,
            SchoolAccess = 24,
            ExportFiles = 25,
            Support = 26,
            SystemLogs = 27,
            Organisation = 28,
            Faculty = 29,
            PreferencesManager = 30,
            CourseManager = 31,
            Applications = 32,
            Staffing = 33,
            YearLevel = 34,
            ReadSchedule = 35,
            ReadAssessment = 36
        }

        /// <summary>
        /// Shared names carry the same numbers as in Permission (Subject 4, Room 9, Faculty 29 and
        /// so on), so a numeric cast between the two keeps the meaning for those members.
        /// </summary>
        public enum RestrictedPermissions
        {
            Unknown = 0,
            Subject = 4,
            StudentGroup = 5,
            PreferenceGroup = 6,
            StudentSet = 7,
            Room = 9,
            Day = 10,
            Line = 11,
            Period = 12,
            Class = 13,
            Preference = 14,
            ScheduledTasks = 20,
            SchoolAccess = 24,
            Support = 26,
            SystemLogs = 27,
            Faculty = 29,
            Applications = 32
        }

        /// <summary>
        /// Letters and digits only; GenerateNonce draws from it, so nonces need no escaping in
        /// headers.
        /// </summary>
        private const string ValidCharsValue = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        private const string ValidUpperChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const string ValidLowerChars = "abcdefghijklmnopqrstuvwxyz";
        private const string ValidNumberChars = "0123456789";
        /// <summary>
        /// The set a password must touch when the special-character bit of the complexity setting
        /// is on; the generator draws from the same set, so generated passwords pass that check.
        /// </summary>
        private const string ValidSpecialChars = "!@#$%^&*?~`<>/\\[]{}|-_=+.,";

        /// <summary>
        /// Seconds per step of the authenticator counter: a PIN stays the same for one 30-second
        /// window.
        /// </summary>
        private const int IntervalLength = 30;
        private const int PinLength = 6;

        // RFC 4648 Base32, the alphabet authenticator apps read secrets in.
        private static readonly SimpleBase.Base32 Base32 = SimpleBase.Base32.Rfc4648;

        /// <summary>
        /// Ten to the power of PinLength, here 1000000, so the truncated hash is cut down to at
        /// most six digits.
        /// </summary>
        private static readonly int PinModulo = (int)Math.Pow(10, PinLength);

        /// <summary>
        /// Public and static, so every request shares it; code outside the two methods below should
        /// lock on the list too.
        /// </summary>
        public static List<AuthenticationDigestSet> DigestSessions = new List<AuthenticationDigestSet>();

        public static string VectorConstString = "YF!Wv5H5BX5Sb&s5";

        /// <summary>
        /// Produces a bcrypt salt string with work factor 11 and revision 'b', which HashPassword
        /// accepts as either salt.
        /// </summary>
        public static string GetNewUserSalt()
        {

            return BCrypt.Net.BCrypt.GenerateSalt(11, 'b');
        }

        /// <summary>
        /// Each of the six digits is drawn on its own from 0 to 9 and appended as text, so leading
        /// zeros survive, e.g. "004719".
        /// </summary>
        public static string GenerateRandomSecurityCode()
        {
            var returnValue = string.Empty;

            for (var i = 0; i < PinLength; i++)
                returnValue += RandomNumberGenerator.GetInt32(0, 10).ToString();

            return returnValue;
        }

        /// <summary>
        /// Ten random bytes are 80 bits, exactly 16 Base32 characters, so the secret has no padding
        /// whatever the flag.
        /// </summary>
        public static string GenerateRandomAuthenticatorCode()
        {
            var keyBytes = new byte[10];
            for (var i = 0; i < 10; i++) keyBytes[i] = Convert.ToByte(RandomNumberGenerator.GetInt32(0, 254));

            return Base32.Encode(keyBytes, false);
        }

        /// <summary>
        /// Decodes the Base32 secret shared with the authenticator app back to the raw HMAC key.
        /// </summary>
        public static string GenerateAuthenticatorPin(string secret)
        {
            return GenerateAuthenticatorPin(Base32.Decode(secret));
        }

        /// <summary>
        /// The counter is whole seconds since the Unix epoch divided by IntervalLength, e.g. 95
        /// seconds gives 95 / 30 = 3, so both sides agree within one window.
        /// </summary>
        public static string GenerateAuthenticatorPin(byte[] key)
        {
            return GenerateAuthenticatorPin(key,
                (long)Math.Floor((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds) /
                IntervalLength);
        }


        /// <summary>
        /// Counter-based one-time PIN: the counter is hashed as 8 big-endian bytes, and dynamic
        /// truncation takes 4 bytes at an offset given by the last hash byte's low nibble.
        /// </summary>
        public static string GenerateAuthenticatorPin(byte[] key, long counter)
        {
            var counterData = BitConverter.GetBytes(counter);
            // The counter must be hashed in big-endian order to match authenticator apps, so
            // little-endian machines reverse the bytes.
            if (BitConverter.IsLittleEndian) Array.Reverse(counterData);

            using (var hmac = new HMACSHA1(key))
            {
                var hash = hmac.ComputeHash(counterData);
                // The low four bits give an offset of 0 to 15; with a 20-byte SHA-1 hash, offset
                // 15 still leaves bytes 15 to 18 in range.
                var otp = hash[hash.Length - 1] & 0xf;
                var rawData = new byte[4];
                Buffer.BlockCopy(hash, otp, rawData, 0, 4);
                // Those four bytes are read as a big-endian integer, so they are reversed before
                // BitConverter reads them on little-endian machines.
                if (BitConverter.IsLittleEndian) Array.Reverse(rawData);

                var rawValue = BitConverter.ToInt32(rawData, 0);
                //OTP Is 30 Second Interval Counter Hashed: HMAC SHA1
                var truncatedHash = rawValue & 0x7FFFFFFF;
                // Masking clears the sign bit; e.g. 1357924680 % 1000000 = 924680, and a smaller
                // result such as 4719 is padded to "004719".
                return (truncatedHash % PinModulo).ToString(CultureInfo.InvariantCulture).PadLeft(PinLength, '0');
            }
        }

        /// <summary>
        /// Same PIN algorithm as GenerateAuthenticatorPin but with its own time step, see the
        /// byte[] overload.
        /// </summary>
        public static string GenerateTDSAuthPin(string secret)
        {
            return GenerateTDSAuthPin(Base32.Decode(secret));
        }

        /// <summary>
        /// Uses a 5-second step instead of IntervalLength, e.g. 12 seconds since the epoch gives
        /// counter 2, so these PINs change six times as often.
        /// </summary>
        public static string GenerateTDSAuthPin(byte[] key)
        {
            return GenerateTDSAuthPin(key,
                (long)Math.Floor((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc))
                    .TotalSeconds) / 5);
        }

        /// <summary>
        /// Identical to the counter overload of GenerateAuthenticatorPin; the two differ only in
        /// how their callers derive the counter.
        /// </summary>
        public static string GenerateTDSAuthPin(byte[] key, long counter)
        {
            var counterData = BitConverter.GetBytes(counter);
            if (BitConverter.IsLittleEndian) Array.Reverse(counterData);

            using (var hmac = new HMACSHA1(key))
            {
                var hash = hmac.ComputeHash(counterData);
                var otp = hash[hash.Length - 1] & 0xf;
                var rawData = new byte[4];
                Buffer.BlockCopy(hash, otp, rawData, 0, 4);
                if (BitConverter.IsLittleEndian) Array.Reverse(rawData);

                var rawValue = BitConverter.ToInt32(rawData, 0);
                var truncatedHash = rawValue & 0x7FFFFFFF;
                return (truncatedHash % PinModulo).ToString(CultureInfo.InvariantCulture).PadLeft(PinLength, '0');
            }
        }

        /// <summary>
        /// Hashes the string's bytes under Encoding.Default and returns 32 lowercase hex
        /// characters.
        /// </summary>
        public static string GenerateMD5Hash(string value)
        {
            return GenerateMD5Hash(Encoding.Default.GetBytes(value));
        }

        public static string GenerateMD5Hash(byte[] value)
        {
            using (var md5 = MD5.Create())
            {
                return ToHex(md5.ComputeHash(value));
            }
        }

        /// <summary>
        /// Applies bcrypt twice: the 60-character result of the first pass, under salt1, is hashed
        /// again under salt2, so checking a password means repeating both passes with the same two
        /// stored salts and comparing the final strings.
        /// </summary>
        public static string HashPassword(string password, string salt1, string salt2)
        {
            var hash1 = BCrypt.Net.BCrypt.HashPassword(password, salt1);

            return BCrypt.Net.BCrypt.HashPassword(hash1, salt2);
        }

        /// <summary>
        /// Serializes the value to JSON with Newtonsoft's default settings before hashing, so equal
        /// hashes need identical JSON, property order included; the Base64 of the 32-byte digest is
        /// 44 characters.
        /// </summary>
        public static string GenerateSecureHash(object value)
        {
            using (var hash = SHA256.Create())
            {
                return Convert.ToBase64String(hash.ComputeHash(
                    Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value))));
            }
        }

        public static string GenerateSecureHash(string value)
        {
            using (var hash = SHA256.Create())
            {
                return Convert.ToBase64String(hash.ComputeHash(Encoding.UTF8.GetBytes(value)));
            }
        }

        public static string GenerateSecureHash(string value1, string value2)
        {
            using (var hash = SHA256.Create())
            {
                return Convert.ToBase64String(hash.ComputeHash(Encoding.UTF8.GetBytes(value1 + value2)));
            }
        }

        /// <summary>
        /// Computes a digest-style response: HA1 over user, realm and the upper-cased secret, HA2
        /// over method and URI, then a final MD5 over HA1, nonce, nc, cnonce, qop and HA2, all
        /// joined by colons and rendered as lowercase hex.
        /// </summary>
        public static string GenerateDigestValue(string userName, string realm, string sharedSecret,
            string requestMethod, string uri, string nonce, string nc, string cnonce, string qop)
        {
            using (var digest = MD5.Create())
            {
                // The secret is upper-cased before hashing, so the other side must hash the
                // upper-cased form too or the values never match.
                var ha1 = ToHex(digest.ComputeHash(Encoding.UTF8.GetBytes(userName + ":" + realm + ":" +
                    sharedSecret.ToString().ToUpper())), false);
                var ha2 = ToHex(digest.ComputeHash(Encoding.UTF8.GetBytes(requestMethod + ":" + uri)), false);

                return ToHex(digest.ComputeHash(Encoding.UTF8.GetBytes(ha1 + ":" + nonce + ":" + nc + ":" + cnonce +
                    ":" + qop + ":" + ha2)), false);
            }
        }

        /// <summary>
        /// Like GenerateDigestValue, but HA1 covers user, application id, secret and time, and the
        /// final hash is over HA1 and HA2 joined with no separator.
        /// </summary>
        public static string GenerateTDSValue(string userName, string applicationId, string sharedSecret, string time,
            string requestMethod, string uri)
        {
            using (var digest = MD5.Create())
            {
                var ha1 = ToHex(digest.ComputeHash(Encoding.UTF8.GetBytes(userName + ":" + applicationId + ":" +
                    sharedSecret + ":" + time)), false);
                var ha2 = ToHex(digest.ComputeHash(Encoding.UTF8.GetBytes(requestMethod + ":" + uri)), false);

                return ToHex(digest.ComputeHash(Encoding.UTF8.GetBytes(ha1 + ha2)), false);
            }
        }

        /// <summary>
        /// Splits the inputs differently from GenerateTDSValue: identity pair in one hash, secret
        /// and time in the other, then both hex strings concatenated and hashed again.
        /// </summary>
        public static string GenerateTDSPartyValue(string userName, string applicationId, string sharedSecret,
            string time)
        {
            using (var digest = MD5.Create())
            {
                var ha1 = ToHex(digest.ComputeHash(Encoding.UTF8.GetBytes(userName + ":" + applicationId)), false);
                var ha2 = ToHex(digest.ComputeHash(Encoding.UTF8.GetBytes(sharedSecret + ":" + time)), false);

                return ToHex(digest.ComputeHash(Encoding.UTF8.GetBytes(ha1 + ha2)), false);
            }
        }

        /// <summary>
        /// The setting packs two values: digits above the last four give the length, the rest is a
        /// bit mask. For the default 180031, 180031 / 10000 floors to 18 characters, and the
        /// remainder 31 sets bits 1, 2, 4, 8 and 16: upper, lower, digit, special, and the name
        /// check, which generation ignores.
        /// </summary>
        public static string GenerateRandomPassword(string configSetting)
        {
            var configInt = 0;
            var validChars = new List<string>();
            var includedCharTypesUsed = new List<string>();
            var returnValue = new StringBuilder();

            if (!int.TryParse(configSetting, out configInt)) configInt = 180031;

            var minLength = Math.Floor(configInt / Math.Pow(10, 4));
            configInt = (int)(configInt - minLength * Math.Pow(10, 4));
            if ((int)Math.Pow(2, 0) == ((int)Math.Pow(2, 0) & configInt)) validChars.Add(ValidUpperChars);
            if ((int)Math.Pow(2, 1) == ((int)Math.Pow(2, 1) & configInt)) validChars.Add(ValidLowerChars);
            if ((int)Math.Pow(2, 2) == ((int)Math.Pow(2, 2) & configInt)) validChars.Add(ValidNumberChars);
            if ((int)Math.Pow(2, 3) == ((int)Math.Pow(2, 3) & configInt)) validChars.Add(ValidSpecialChars);
            // With no class bit set, lowercase letters are used, so the loop always has something
            // to draw from.
            if (validChars.Count == 0) validChars.Add(ValidLowerChars);

            // A length of 0 skips the loop and returns an empty string.
            while (returnValue.Length < minLength)
            {
                string addChar;
                // For the first half of the length, classes are picked at random; after that, any
                // class not yet used is forced in list order. With 18 characters and four classes,
                // positions 9 to 17 leave room for every class.
                if (includedCharTypesUsed.Count == validChars.Count || returnValue.Length < minLength * 0.5d)
                    addChar = validChars[RandomNumberGenerator.GetInt32(0, validChars.Count)];
                else addChar = validChars.Except(includedCharTypesUsed).First();

                // Records each class once, so the Count comparison above tells when all enabled
                // classes have appeared.
                if (!includedCharTypesUsed.Contains(addChar)) includedCharTypesUsed.Add(addChar);
                returnValue.Append(addChar[RandomNumberGenerator.GetInt32(0, addChar.Length)]);
            }

            return returnValue.ToString();
        }

        /// <summary>
        /// Applies the same packed setting as GenerateRandomPassword and returns every failed rule
        /// as a code: -1 for length, 0 to 3 for a missing upper, lower, digit or special character,
        /// and 4 for containing a name. An empty list means the password passes.
        /// </summary>
        public static ICollection<int> TestPasswordComplexityResult(string configSetting, string password,
            string username, string firstname, string lastname)
        {
            var configInt = 0;

            if (!int.TryParse(configSetting, out configInt))
            {
                configInt = 180031;
            }

            var minLength = Math.Floor(configInt / Math.Pow(10, 4));
            configInt = (int)(configInt - minLength * Math.Pow(10, 4));

            var result = new List<int>();

            if (password.Length < minLength)
            {
                result.Add(-1);
            }

            if ((int)Math.Pow(2, 0) == ((int)Math.Pow(2, 0) & configInt) &&
                ConstainsChar(ValidUpperChars, password) == false)
            {
                result.Add(0);
            }

            if ((int)Math.Pow(2, 1) == ((int)Math.Pow(2, 1) & configInt) &&
                ConstainsChar(ValidLowerChars, password) == false)
            {
                result.Add(1);
            }

            if ((int)Math.Pow(2, 2) == ((int)Math.Pow(2, 2) & configInt) &&
                ConstainsChar(ValidNumberChars, password) == false)
            {
                result.Add(2);
            }

            if ((int)Math.Pow(2, 3) == ((int)Math.Pow(2, 3) & configInt) &&
                ConstainsChar(ValidSpecialChars, password) == false)
            {
                result.Add(3);
            }

            // The else-if chain adds code 4 at most once, whichever of username, first name or
            // last name matches; empty first and last names are skipped by their Length checks.
            if ((int)Math.Pow(2, 4) == ((int)Math.Pow(2, 4) & configInt) &&
                password.ToLower().Contains(username.ToLower()))
            {
                result.Add(4);
            }
            else if ((int)Math.Pow(2, 4) == ((int)Math.Pow(2, 4) & configInt) &&
                     firstname.Length > 0 && password.ToLower().Contains(firstname.ToLower()))
            {
                result.Add(4);
            }
            else if ((int)Math.Pow(2, 4) == ((int)Math.Pow(2, 4) & configInt) &&
                     lastname.Length > 0 && password.ToLower().Contains(lastname.ToLower()))
            {
                result.Add(4);
            }

            return result;
        }

        /// <summary>
        /// Checks the same rules in the same order as TestPasswordComplexityResult, but throws
        /// InvalidDataException on the first failure, so only one problem is reported per call.
        /// </summary>
        public static void TestPasswordComplexity(string configSetting, string password, string username,
            string firstname, string lastname)
        {
            var configInt = 0;

            if (!int.TryParse(configSetting, out configInt))
            {
                configInt = 180031;
            }

            var minLength = Math.Floor(configInt / Math.Pow(10, 4));
            configInt = (int)(configInt - minLength * Math.Pow(10, 4));

            if (password.Length < minLength)
            {
                throw new InvalidDataException("The given password does not meet the minimum length of " + minLength +
                                               " characters");
            }


            if ((int)Math.Pow(2, 0) == ((int)Math.Pow(2, 0) & configInt) &&
                ConstainsChar(ValidUpperChars, password) == false)
            {
                throw new InvalidDataException(
                    "The given password does not meet the minimum requirement of as least one upper case character");
            }

            if ((int)Math.Pow(2, 1) == ((int)Math.Pow(2, 1) & configInt) &&
                ConstainsChar(ValidLowerChars, password) == false)
            {
                throw new InvalidDataException(
                    "The given password does not meet the minimum requirement of as least one lower case character");
            }

            if ((int)Math.Pow(2, 2) == ((int)Math.Pow(2, 2) & configInt) &&
                ConstainsChar(ValidNumberChars, password) == false)
            {
                throw new InvalidDataException(
                    "The given password does not meet the minimum requirement of as least one numeric character");
            }

            if ((int)Math.Pow(2, 3) == ((int)Math.Pow(2, 3) & configInt) &&
                ConstainsChar(ValidSpecialChars, password) == false)
            {
                throw new InvalidDataException(
                    "The given password does not meet the minimum requirement of as least one special character");
            }

            if ((int)Math.Pow(2, 4) == ((int)Math.Pow(2, 4) & configInt) &&
                password.ToLower().Contains(username.ToLower()))
            {
                throw new InvalidDataException(
                    "The given password does not meet the minimum requirement as it contains the user's username");
            }

            if ((int)Math.Pow(2, 4) == ((int)Math.Pow(2, 4) & configInt) &&
                firstname.Length > 0 && password.ToLower().Contains(firstname.ToLower()))
            {
                throw new InvalidDataException(
                    "The given password does not meet the minimum requirement as it contains the user's first name");
            }

            if ((int)Math.Pow(2, 4) == ((int)Math.Pow(2, 4) & configInt) &&
                lastname.Length > 0 && password.ToLower().Contains(lastname.ToLower()))
            {
                throw new InvalidDataException(
                    "The given password does not meet the minimum requirement as it contains the user's last name");
            }
        }

        /// <summary>
        /// Returns true on the first character of testing found in valid; an empty testing string
        /// gives false.
        /// </summary>
        private static bool ConstainsChar(string valid, string testing)
        {
            var checkChars = valid.ToArray();
            foreach (var testChar in testing)
                if (checkChars.Contains(testChar))
                    return true;

            return false;
        }

        /// <summary>
        /// Two hex digits per byte, lowercase unless asked, e.g. { 0x0A, 0xFF } gives "0aff".
        /// </summary>
        public static string ToHex(byte[] bytes, bool upperCase = false)
        {
            var result = new StringBuilder(bytes.Length * 2);
            for (var i = 0; i < bytes.Length; i++)
                result.Append(bytes[i].ToString(upperCase ? "X2" : "x2"));

            return result.ToString();
        }

        /// <summary>
        /// Reads two characters at each even index, so "0aff" gives { 0x0A, 0xFF }; an odd-length
        /// string makes the last Substring run past the end and throw.
        /// </summary>
        public static byte[] FromHex(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                .Where(x => x % 2 == 0)
                .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                .ToArray();
        }

        /// <summary>
        /// Draws each character from ValidCharsValue with the cryptographic generator.
        /// </summary>
        public static string GenerateNonce(int length)
        {
            var builder = new StringBuilder();
            for (var i = 0; i < length; i++) builder.Append(ValidCharsValue[RandomNumberGenerator.GetInt32(0, ValidCharsValue.Length - 1)]);

            return builder.ToString();
        }

        /// <summary>
        /// New entries start with LastNC 1 and PreAuthenticated false, stamped with local time.
        /// </summary>
        public static void AddDigest(string nonce)
        {
            lock (DigestSessions)
            {
                DigestSessions.Add(new AuthenticationDigestSet { Nonce = nonce, Generated = DateTime.Now, LastNC = 1, PreAuthenticated = false });
            }
        }

        /// <summary>
        /// Each lookup raises LastNC by one, so a caller comparing the client's nc sees the count
        /// after this request; an unknown nonce returns null and changes nothing.
        /// </summary>
        public static AuthenticationDigestSet GetDigestForNonce(string nonce)
        {
            lock (DigestSessions)
            {
                var result = DigestSessions.Where(p => p.Nonce.Equals(nonce)).FirstOrDefault();
                if (result != null) result.LastNC++;
                return result;
            }
        }

        /// <summary>
        /// The default IV is the ASCII bytes of VectorConstString, 16 bytes as AES needs. The
        /// client-specific IV is the 16-byte MD5 of GetUniqueClientId, so text encrypted that way
        /// only decrypts for the same IP and User-Agent.
        /// </summary>
        protected static byte[] GetClientSpecificIV(bool clientSpecific = false)
        {
            if (clientSpecific == false) return Encoding.ASCII.GetBytes(VectorConstString);

            using (var md5 = MD5.Create())
            {
                return md5.ComputeHash(Encoding.UTF8.GetBytes(GetUniqueClientId(SessionAccess.CurrentContext)));
            }
        }

        /// <summary>
        /// Passing null for the IV makes the core overload choose the default or client-specific
        /// IV.
        /// </summary>
        public static async Task<string> EncryptData(string value, bool clientSpecific = false)
        {
            return await EncryptData(value, null, clientSpecific);
        }

        /// <summary>
        /// Output is hex of a 64-byte HMAC-SHA512 tag over the ciphertext followed by the
        /// ciphertext. E.g. a 5-character value pads to one 16-byte block, giving 80 bytes or 160
        /// hex characters. With the default fixed IV, equal inputs give equal outputs, which the
        /// cookie-name derivation relies on.
        /// </summary>
        public static async Task<string> EncryptData(string value, byte[] iV, bool clientSpecific = false)
        {
            using (Aes provider = Aes.Create())
            {
                // AES accepts only 16, 24 or 32 key bytes, so the UTF-8 form of the CryptoKey
                // setting must have one of those lengths or setting Key throws.
                provider.Key = Encoding.UTF8.GetBytes(Settings.GetSetting("CryptoKey", "CRYPTO_KEY_PLACEHOLDER_32_CHARS!"));
                provider.Mode = CipherMode.CBC;
                provider.Padding = PaddingMode.PKCS7;
                var encryptor = provider.CreateEncryptor(provider.Key, iV ?? GetClientSpecificIV(clientSpecific));

                byte[] encryptedBytes = new byte[0];
                using (var msEncrypt = new MemoryStream())
                {

                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (var swEncrypt = new StreamWriter(csEncrypt))
                            await swEncrypt.WriteAsync(value);
                    }

                    // Read only after the CryptoStream is disposed, since disposing writes the
                    // final padded block.
                    encryptedBytes = msEncrypt.ToArray();
                }

                using (var readStream = new MemoryStream(encryptedBytes))
                {
                    // The tag key comes from a separate HMACKey setting, and DecryptData must use
                    // the same one to accept the data.
                    using (var hmacTransform = new HMACSHA512(Encoding.UTF8.GetBytes(Settings.GetSetting("HMACKey", "HMAC_KEY_PLACEHOLDER"))))
                    {
                        var output = new List<byte>();
                        output.AddRange(await hmacTransform.ComputeHashAsync(readStream));
                        output.AddRange(encryptedBytes);
                        return ToHex(output.ToArray());
                    }
                }
            }
        }

        public static async Task<string> DecryptData(string value, bool clientSpecific = false)
        {
            return await DecryptData(value, null, clientSpecific);
        }

        /// <summary>
        /// Reverses EncryptData: the first 64 bytes are the stored tag, and the rest must hash to
        /// it before any decryption happens.
        /// </summary>
        public static async Task<string> DecryptData(string value, byte[] iV, bool clientSpecific = false)
        {
            using (Aes provider = Aes.Create())
            {
                provider.Key = Encoding.UTF8.GetBytes(Settings.GetSetting("CryptoKey", "CRYPTO_KEY_PLACEHOLDER_32_CHARS!"));
                provider.Mode = CipherMode.CBC;
                provider.Padding = PaddingMode.PKCS7;
                var decryptor = provider.CreateDecryptor(provider.Key, iV ?? GetClientSpecificIV(clientSpecific));

                using (var msDecrypt = new MemoryStream(FromHex(value)))
                {
                    using (var hmacTransform = new HMACSHA512(Encoding.UTF8.GetBytes(Settings.GetSetting("HMACKey", "HMAC_KEY_PLACEHOLDER"))))
                    {
                        var expectedHmac = new byte[64];
                        // Reading the tag moves the stream to offset 64, so the hash below covers
                        // only the ciphertext.
                        await msDecrypt.ReadAsync(expectedHmac, 0, expectedHmac.Length);

                        var hmacSha = await hmacTransform.ComputeHashAsync(msDecrypt);
                        if (!hmacSha.SequenceEqual(expectedHmac))
                        {
                            // A wrong key, altered text or truncated input all end here before
                            // decryption, and the cookie readers turn this into null or default.
                            throw new Exception("Encryption authentication failure");
                        }

                        // Hashing read the stream to its end, so it is moved back to the start of
                        // the ciphertext before decrypting.
                        msDecrypt.Position = expectedHmac.Length;
                    }

                    using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (var srDecrypt = new StreamReader(csDecrypt))
                        {
                            return srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Serializes the value to JSON and stores it through the string overload.
        /// </summary>
        public static async Task SetSecureCookie<T>(string name, T value, bool isSession, DateTime? expiry = null)
        {
            await SetSecureCookie(name, JsonSerialize(value), isSession, expiry);
        }

        /// <summary>
        /// The cookie key is the first 12 hex characters of the encrypted name, which stay the same
        /// across calls because the fixed IV is used; the value is encrypted fresh here and checked
        /// against its tag when read.
        /// </summary>
        public static async Task SetSecureCookie(string name, string value, bool isSession, DateTime? expiry = null)
        {
            var encryptedName = (await EncryptData(name)).Substring(0, 12);

            var options = new CookieOptions();
            options.HttpOnly = true;
            options.Secure = true;
            options.SameSite = SameSiteMode.Lax;

            // On hosts other than localhost the cookie is scoped to the request host, with any
            // leading dot removed.
            if (!(SessionAccess.CurrentContext.Request.Host.Host == "localhost"))
            {
                var useHost = SessionAccess.CurrentContext.Request.Host.Host;
                if (useHost.StartsWith(".")) useHost = useHost.Substring(1, useHost.Length - 1);
                options.Domain = useHost;
            }

            // Only non-session cookies get a path, the app's PathBase or "/" when that is empty;
            // session cookies leave Path unset.
            if (!isSession)
            {
                options.Path = SessionAccess.CurrentContext.Request.PathBase;

                if (options.Path.Length == 0) options.Path = "/";
            }

            if (expiry != null) options.Expires = expiry;

            SessionAccess.CurrentContext.Response.Cookies.Append(encryptedName,
                await EncryptData(value), options);
        }

        /// <summary>
        /// Takes the stored cookie name as given, not the plain name. It repeats SetSecureCookie's
        /// domain and path rules because a browser only replaces a cookie whose domain and path
        /// match, and the 1970 expiry makes it drop the empty value.
        /// </summary>
        public static void DeleteCookie(string name, bool isSession)
        {
            var options = new CookieOptions();
            options.HttpOnly = true;
            options.Secure = true;
            options.SameSite = SameSiteMode.Strict;

            if (!(SessionAccess.CurrentContext.Request.Host.Host == "localhost"))
            {
                var useHost = SessionAccess.CurrentContext.Request.Host.Host;
                if (useHost.StartsWith(".")) useHost = useHost.Substring(1, useHost.Length - 1);
                options.Domain = useHost;
            }

            if (!isSession)
            {
                options.Path = SessionAccess.CurrentContext.Request.PathBase;

                if (options.Path.Length == 0) options.Path = "/";
            }

            options.Expires = new DateTime(1970, 1, 1);

            SessionAccess.CurrentContext.Response.Cookies.Append(name, "", options);
        }

        /// <summary>
        /// Derives the stored key from the plain name the same way SetSecureCookie does, then
        /// expires it.
        /// </summary>
        public static async Task ClearSecureCookie(string name)
        {
            var encryptedName = (await EncryptData(name)).Substring(0, 12);
            DeleteCookie(encryptedName, false);
        }

        /// <summary>
        /// Expires every cookie the request sent, encrypted or not.
        /// </summary>
        public static void ClearAllSecureCookies()
        {
            // Fetch all cookies that exist 
            var cookies = SessionAccess.CurrentContext.Request.Cookies;
            foreach (var cookie in cookies.Keys)
                DeleteCookie(cookie, false);
        }

        /// <summary>
        /// Keeps a cookie if its name equals the derived key of an entry in keys, or contains any
        /// entry of plainKeys as a substring, e.g. plain key "lang" keeps "lang_pref"; all others
        /// are expired.
        /// </summary>
        public static async Task ClearAllSecureCookiesExcept(ICollection<string> keys, ICollection<string> plainKeys)
        {
            var encryptedKeys = new List<string>();
            foreach (var key in keys)
            {
                encryptedKeys.Add((await EncryptData(key)).Substring(0, 12));
            }

            // Fetch all cookies that exist but are not secured
            var cookies = SessionAccess.CurrentContext.Request.Cookies;
            foreach (var cookie in cookies.Keys)
                if (!encryptedKeys.Contains(cookie) && plainKeys.Any(cookie.Contains) == false)
                    DeleteCookie(cookie, false);
        }

        /// <summary>
        /// Any failure, including a missing cookie, a failed tag check or bad JSON, yields
        /// default(T), so callers cannot tell absence from corruption.
        /// </summary>
        public static async Task<T> GetSecureCookie<T>(string name)
        {
            try
            {
                var value = await GetSecureCookie(name);
                return value != null ? JsonDeserialize<T>(value) : default(T);
            }
            catch (Exception)
            {
                // Most likely cookie does not exist
                return default(T);
            }
        }

        /// <summary>
        /// Looks the cookie up by its derived key; returns null when absent or when decryption
        /// throws.
        /// </summary>
        public static async Task<string> GetSecureCookie(string name)
        {
            try
            {
                var encryptedName = (await EncryptData(name)).Substring(0, 12);
                return SessionAccess.CurrentContext.Request.Cookies[encryptedName] != null ? await DecryptData(SessionAccess.CurrentContext.Request.Cookies[encryptedName]) : null;
            }
            catch (Exception)
            {
                // Most likely cookie does not exist
                return null;
            }
        }

        /// <summary>
        /// Serializes to XML, then encrypts with the default IV.
        /// </summary>
        public static async Task<string> SecureXMLSerialize<T>(T value)
        {
            return await EncryptData(XMLSerialize(value));
        }

        /// <summary>
        /// Decrypts first, so a failed tag check throws before any XML is parsed.
        /// </summary>
        public static async Task<T> SecureXMLDeserialize<T>(string value)
        {
            return XMLDeserialize<T>(await DecryptData(value));
        }

        public static string GetClientIP()
        {
            var address = SessionAccess.CurrentContext.Connection.RemoteIpAddress.ToString();
            if (address.Length == 0)
            {
                address = "A1b2C3d4E5f6G7h8";
            }

            if (address.LastIndexOf(":") > 0)
            {
                var index = address.LastIndexOf(":") + 1;
                var length = address.Length - index;
                address = address.Substring(index, length);
            }

            return address;
        }

        /// <summary>
        /// SHA-256 of the remote IP text joined with the User-Agent, as Base64; either changing
        /// gives a different id and so a different client-specific IV.
        /// </summary>
        public static string GetUniqueClientId(HttpContext context)
        {
            var userAgent = context.Request.Headers["User-Agent"];

            return GenerateSecureHash(context.Connection.RemoteIpAddress.ToString(), userAgent.ToString());
        }

        [Obsolete("Marked as Obsolete during .NET Core upgrade")]
        public static DateTime GetSessionTimeout(HttpRequest request, string cookieName)
        {
            return DateTime.Now;
        }

        /// <summary>
        /// Takes the domain from the request, or an empty domain when there is no context.
        /// </summary>
        public static string ProcessConfigurationPath(string pathConfigurationName, HttpContext context)
        {
            var domain = context == null ? "" : Integrations.ExtractRequestDomain(context.Request) ?? "";
            return ProcessConfigurationPath(pathConfigurationName, domain, context);
        }

        public static string ProcessConfigurationPath(string pathConfigurationName, string domain, HttpContext context = null)
        {
            var path = Settings.GetSetting(pathConfigurationName, "");

            if (path.StartsWith("~/") && context != null)
            {
                path = path.Replace("~/", Microsoft.AspNetCore.Http.Extensions.UriHelper.BuildAbsolute(
                    context.Request.Scheme, context.Request.Host, path.Replace("~/", "")));
            }

            path = path
                .Replace("[domain]", domain.Length > 0 ? domain : "")
                .Replace("http://.", "http://")
                .Replace("https://.", "https://");
            return path;
        }

        /// <summary>
        /// Applies the same "[domain]" substitution and dot folding to a given path; a null path
        /// becomes an empty string.
        /// </summary>
        public static string ProcessPathDomain(string path, HttpContext context)
        {
            var domain = context == null ? "" : Integrations.ExtractRequestDomain(context.Request) ?? "";
            path = (path ?? "")
                .Replace("[domain]", domain.Length > 0 ? domain : "")
                .Replace("http://.", "http://")
                .Replace("https://.", "https://");
            return path;
        }

        public static string ProcessPathDomain(string path)
        {
            return ProcessPathDomain(path, SessionAccess.CurrentContext);
        }

        /// <summary>
        /// The authentication URL comes from the TDS_AuthenticationPath setting with the request's
        /// domain filled in.
        /// </summary>
        public static string GetAuthenticationPath(HttpContext context)
        {
            return ProcessConfigurationPath("TDS_AuthenticationPath", context);
        }

        public static string GetAuthenticationPath()
        {
            return GetAuthenticationPath(SessionAccess.CurrentContext);
        }

        /// <summary>
        /// Fills in the given domain with no request context, so a "~/" prefix is left as it is.
        /// </summary>
        public static string GetAuthenticationPath(string domain)
        {
            return ProcessConfigurationPath("TDS_AuthenticationPath", domain);
        }

        /// <summary>
        /// Joins "/", PathBase and the partial path, then collapses repeated slashes until none
        /// remain, e.g. PathBase "/app" and "/css/a.css" give "//app/css/a.css" and then
        /// "/app/css/a.css". With addVersion, a timestamp query string is appended.
        /// </summary>
        public static string GetResourcesPath(string resourcePartialPath, HttpContext context, bool addVersion = false)
        {
            var result = "/" + context.Request.PathBase + resourcePartialPath;
            if (addVersion)
            {
                result += "?" + GetUniqueId(true);
            }

            while (result.Contains("//")) result = result.Replace("//", "/");

            return result;
        }

        /// <summary>
        /// The shorter form is the 18-character UTC timestamp alone; the full form appends a
        /// dash-free uppercase GUID of 32 characters, 50 in all.
        /// </summary>
        public static string GetUniqueId(bool shorter = false)
        {
            if (shorter)
            {
                return DateTime.UtcNow.ToString("yyyyMMddhhmmssffff");
            }

            return DateTime.UtcNow.ToString("yyyyMMddhhmmssffff") + Guid.NewGuid().ToString("N").ToUpper();
        }
    }
}
