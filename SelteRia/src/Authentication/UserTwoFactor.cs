using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using SelteRia.Business;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Messaging;
using static SelteRia.Messaging.Types;
using SelteRia.Model;
using ZenvaFen;
using TwoFactorTypes = SelteRia.DBData.Authentication.Model.UserTwoFactor.TwoFactorTypes;

namespace SelteRia.Authentication;

[DataContract]
public partial class UserTwoFactor
{
    [DataMember]
    public long UserID { get; set; }

    [DataMember]
    public List<UserTwoFactor_Factor> EnabledTypes { get; set; }

    /// <summary>
    /// Synchronises the stored factor rows for userId with EnabledTypes. Rows whose type appears in
    /// the list are updated in place, types with no row are inserted, and rows whose type no longer
    /// appears are deleted. The initial argument is not read here.
    /// </summary>
    public async Task Store(long userId, bool initial = false)
    {
        using (TDSContext db = new(Security.Security.GetTTSIDfromInteger((int)userId), 1, true))
        {
            // The rows are keyed by factor type, so ToDictionary throws if the table holds two
            // rows of the same type for this user.
            var old = (await db.Authentication_SchoolSecondFactor.Where(a => a.TTSID == userId).OrderBy(a => a.ID).ToArrayAsync()).Select(a => new
            {
                a.ID,
                a.TTSID,
                Item = a
            }).ToDictionary(a => (TwoFactorTypes)a.Item.Type);

            foreach (var e in this.EnabledTypes)
            {
                var type = e.Type;
                if (old.TryGetValue(type, out var o))
                {
                    // Removing the matched entry leaves in old only the rows with no counterpart
                    // in EnabledTypes, and those are the rows deleted below.
                    old.Remove(type);
                    // The row is tracked by the context, so these assignments are written by the
                    // SaveChangesAsync at the end of the method.
                    o.Item.Secret = e.Secret;
                    o.Item.Enabled = e.Enabled;
                    o.Item.Initial = e.Initial;
                    o.Item.ValidTo = e.ValidTo;
                    continue;
                }

                await db.Authentication_SchoolSecondFactor.AddAsync(new Authentication_SchoolSecondFactor()
                {
                    TTSID = userId,
                    Type = (int)type,
                    Secret = e.Secret,
                    Enabled = e.Enabled,
                    Initial = e.Initial,
                    ValidTo = e.ValidTo
                });
            }

            if (old.Count > 0)
                await db.Authentication_SchoolSecondFactor.Where(a => old.Values.Select(b => b.ID).Contains(a.ID)).ExecuteDeleteAsync();

            await db.SaveChangesAsync();
        }
    }

    /// <summary>
    /// Sets the secret for one factor type of UserID in the authentication store and creates the
    /// row when none exists. validTo is applied only to a new row, so an existing row keeps its
    /// stored ValidTo.
    /// </summary>
    public async Task SetSecret(TwoFactorTypes type, string? secret, DateTime? validTo)
    {
        using (AuthContext db = new(true))
        {
            var match = await db.UserTwoFactor
                .Where(a => a.TTSID == Security.Security.GetTTSIDfromInteger((int)UserID) && a.Type == type)
                .FirstOrDefaultAsync();

            if (match == null)
            {
                match = new DBData.Authentication.Model.UserTwoFactor()
                {
                    TTSID = Security.Security.GetTTSIDfromInteger((int)UserID),
                    Type = type,
                    ValidTo = validTo
                };
            }

            match.Secret = secret;

            // An ID of zero means the entity was just built above and has no row yet, so it is
            // added rather than updated.
            if (match.ID == 0)
                match = db.UserTwoFactor.Add(match).Entity;
            else
                db.UserTwoFactor.Update(match);

            await db.SaveChangesAsync();
        }
    }

    /// <summary>
    /// Returns the contact the factor would use: the primary email, or else the first email, or the
    /// first mobile number. It throws when that contact is missing, and any other type returns an
    /// empty string.
    /// </summary>
    public static async Task<string> CheckTwoFactorOptionValid(TwoFactorTypes type, int userId)
    {
        User usr = await UserData.GetUser(userId);

        if (type == TwoFactorTypes.Email)
        {
            if (usr.Emails == null || !usr.Emails.Any())
                throw new Exception("You must have an email address on your account prior to enabling email based two factor authentication.");

            return (usr.Emails.FirstOrDefault(a => a.Primary) ?? usr.Emails.First()).Address;
        }
        else if (type == TwoFactorTypes.SMS)
        {
            if (usr.Numbers == null || !usr.Numbers.Any(a => a.Type == NORLAVEX_Number.NumberType.Mobile))
                throw new Exception("You must have a mobile phone number on your account prior to enabling email based two factor authentication.");

            return usr.Numbers.First(a => a.Type == NORLAVEX_Number.NumberType.Mobile).Number;
        }
        else
            return "";
    }

    /// <summary>
    /// Produces a first code without storing it. Email and SMS codes are sent to the user. For
    /// Authenticator a different generator is used and nothing is sent, so the caller receives the
    /// value directly. A type that is none of the three is sent by email.
    /// </summary>
    public static async Task<string> SendInitialSecurityCodeAsync(TwoFactorTypes type, int userId)
    {
        User usr = await UserData.GetUser(userId);
        string code = ZenvaFen.Security.Security.GenerateRandomSecurityCode();
        DistributionType messageType = DistributionType.Email;

        if (type == TwoFactorTypes.Email)
        {
            if (usr.Emails == null || !usr.Emails.Any())
                throw new Exception("You must have an email address on your account prior to enabling email based two factor authentication.");

            messageType = DistributionType.Email;
        }
        else if (type == TwoFactorTypes.SMS)
        {
            if (usr.Numbers == null || !usr.Numbers.Any(a => a.Type == NORLAVEX_Number.NumberType.Mobile))
                throw new Exception("You must have a mobile phone number on your account prior to enabling email based two factor authentication.");

            messageType = DistributionType.SMS;
        }
        else if(type == TwoFactorTypes.Authenticator)
            code = ZenvaFen.Security.Security.GenerateRandomAuthenticatorCode();

        if (type != TwoFactorTypes.Authenticator)
        {
            await SendTwoFactorMessage(messageType, code, userId);
        }

        return code;
    }

    public static async Task SendSecurityCode(TwoFactorTypes type, int userId, bool initial = false)
    {
        User usr = await UserData.GetUser(userId);
        UserTwoFactor twoFactor = new UserTwoFactor(usr.ID);
        string code = ZenvaFen.Security.Security.GenerateRandomSecurityCode();

        // The factor of this type is updated or added, and the user's other factors are kept.
        // The code expires 30 minutes from now, e.g. sent 10:00, valid until 10:30.
        twoFactor.EnabledTypes ??= new List<UserTwoFactor_Factor>();
        var factor = twoFactor.EnabledTypes.FirstOrDefault(a => a.Type == type);
        if (factor == null)
        {
            factor = new UserTwoFactor_Factor() { Type = type };
            twoFactor.EnabledTypes.Add(factor);
        }
        factor.Enabled = true;
        factor.Secret = code;
        factor.Initial = initial;
        factor.ValidTo = DatesAndTimes.Now.AddMinutes(30);
        // The code is stored before the contact checks below, so it stays saved even when one of
        // those checks throws.
        await twoFactor.Store(usr.ID, initial);

        // Email is the default, so any type other than SMS, Authenticator included, is sent by
        // email.
        DistributionType messageType = DistributionType.Email;

        if (type == TwoFactorTypes.Email)
        {
            if (usr.Emails == null || !usr.Emails.Any())
            {
                throw new Exception("You must have an email address on your account prior to enabling email based two factor authentication.");
            }

            messageType = DistributionType.Email;
        }
        else if (type == TwoFactorTypes.SMS)
        {
            if (usr.Numbers == null || !usr.Numbers.Any(a => a.Type == NORLAVEX_Number.NumberType.Mobile))
            {
                throw new Exception("You must have a mobile phone number on your account prior to enabling email based two factor authentication.");
            }

            messageType = DistributionType.SMS;
        }

        await SendTwoFactorMessage(messageType, code, userId);
    }

    /// <summary>
    /// Builds a message for the given channel, sent from the bot account to the single user
    /// recipient, and hands it to Store.
    /// </summary>
    private static async Task SendTwoFactorMessage(DistributionType type, string code, int userId)
    {
        Message message = new Message()
        {
            Sender = (int)StandardUser.Bot,
            SchoolID = 1,
            ClientSystemID = 1,
            Title = "Contoso Scheduling Two Factor",
            Content = "Your timetabling verification code is: " + code,
            Distribution = new List<DistributionType>() { type },
            Recipients = new List<MessageRecipient>() { new MessageRecipient() { RecipientType = RecipientType.User, RecipientID = userId } }
        };

        await message.Store();
    }

    /// <summary>
    /// Email and SMS codes must match and be unexpired. With ValidTo at 10:30, a check at 10:29
    /// passes and a check at 10:31 fails. Authenticator input is compared with the pin computed
    /// from the stored secret. When the user has no factor of the type, the switch sees null and
    /// the result is false.
    /// </summary>
    public static async Task<bool> ValidateSecondFactor(TwoFactorTypes type, int userId, string secondFactor)
    {
        UserTwoFactor twoFactor = new UserTwoFactor(userId);
        var match = twoFactor.EnabledTypes.Where(a => a.Type == type).FirstOrDefault();

        bool result = match?.Type switch
        {
            TwoFactorTypes.Email or TwoFactorTypes.SMS => match.Secret == secondFactor && (match.ValidTo != null && match.ValidTo >= DatesAndTimes.Now),
            TwoFactorTypes.Authenticator => ZenvaFen.Security.Security.GenerateAuthenticatorPin(match.Secret) == secondFactor,
            _ => false
        };

        if(match != null && result)
        {
            // After a successful Email or SMS check the code is cleared and stored, so it cannot
            // be used twice. The Authenticator secret is kept because every later pin is derived
            // from it.
            if (match.Type != TwoFactorTypes.Authenticator)
            {
                match.Secret = "";
                match.ValidTo = null;
                match.Initial = false;

                await twoFactor.Store(userId);
            }
        }

        return result;
    }

    /// <summary>
    /// Marks every factor disabled but keeps the rows and secrets, so Store updates them rather
    /// than deleting them.
    /// </summary>
    public static async Task DisableTwoFactor(int userId)
    {
        UserTwoFactor twoFactor = new UserTwoFactor(userId);
        foreach (var type in twoFactor.EnabledTypes)
            type.Enabled = false;

        await twoFactor.Store(userId);
    }

    public static async Task<string> GenerateAuthenticatorURL(string secret, int userId)
    {
        User user = await UserData.GetUser(userId);

        // Builds an otpauth key URI for authenticator apps. The username and issuer are
        // percent-escaped, while the secret is inserted as given.
        return $"otpauth://totp/{Uri.EscapeDataString(user.Username)}?secret={secret}&issuer={Uri.EscapeDataString("Contoso Scheduling")}";
    }
}

[DataContract]
public class UserTwoFactor_Factor
{
    [DataMember]
    public TwoFactorTypes Type { get; set; }
    [DataMember]
    public bool Enabled { get; set; }
    /// <summary>
    /// Secret, Initial and ValidTo carry no DataMember, so data contract serialization omits them
    /// and only Type and Enabled travel with the object.
    /// </summary>
    public string? Secret { get; set; }
    public bool Initial { get; set; } = false;
    public DateTime? ValidTo { get; set; }
}
