// Stand-in for the LANVARO host: sign-in and accounts, plain and in memory. Passwords are kept as a salted PBKDF2 hash,
// tokens are random strings that expire and name their account, one-time codes are bound to device and account, and
// "mail" (codes, recovery tokens) is one line on the console of the host. Tokens and codes live per Application.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using CALRIBEX.LANVARO.Adapter;
using CALRIBEX.LANVARO.Mapping;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Security.KeyIssuer;
using CALRIBEX.LANVARO.Security.Principal;

namespace CALRIBEX.LANVARO.Security
{
    public interface ISecurityProfile
    {
        Guid ID { get; }

        bool IsAllowedLogin();

        string Name { get; }
    }

    // the tokens and codes of one Application
    internal sealed class SecurityState
    {
        private static readonly ConditionalWeakTable<Application, SecurityState> states = new ConditionalWeakTable<Application, SecurityState>();

        public static SecurityState Current => states.GetOrCreateValue(Application.Current);

        public readonly Dictionary<string, (string Kind, Guid Account, DateTime Expires)> Tokens = new Dictionary<string, (string, Guid, DateTime)>();

        public readonly Dictionary<(string Device, Guid Account), (int Code, DateTime Expires)> Codes = new Dictionary<(string, Guid), (int, DateTime)>();
    }

    public static class OTPStore
    {
        // a code lives 10 minutes; a new code for the same device and account replaces the old one
        public static int Generate(string deviceId, Guid userId)
        {
            SecurityState state = SecurityState.Current;
            int code = RandomNumberGenerator.GetInt32(100000, 1000000);
            lock (state)
            {
                state.Codes[(deviceId, userId)] = (code, DateTime.UtcNow.AddMinutes(10));
            }
            return code;
        }

        public static bool IsValid(string deviceId, Guid userId, int code)
        {
            SecurityState state = SecurityState.Current;
            lock (state)
            {
                return state.Codes.TryGetValue((deviceId, userId), out var entry) && entry.Code == code && entry.Expires > DateTime.UtcNow;
            }
        }

        public static void Remove(string deviceId, Guid userId)
        {
            SecurityState state = SecurityState.Current;
            lock (state)
            {
                state.Codes.Remove((deviceId, userId));
            }
        }
    }

    public class SubSelection
    {
        public string Label { get; set; }

        public string Name { get; set; }
    }

    // an access policy: a profile name and the accounts that have it
    public class UserProfileInformation
    {
        public string Name { get; set; }

        public List<string> UserNames { get; set; }

        // the profiles of the accounts in the store
        internal static IEnumerable<UserProfileInformation> FromAccounts()
        {
            return EntityStore.Query(typeof(User)).Cast<User>().AsEnumerable().SelectMany(u => u.GetProfiles().Select(p => (Profile: p, u.UserName)))
                .GroupBy(i => i.Profile).Select(g => new UserProfileInformation { Name = g.Key, UserNames = g.Select(i => i.UserName).ToList() }).ToList();
        }
    }
}

namespace CALRIBEX.LANVARO.Security.Principal
{
    public class AccountException : System.Exception
    {
        public AccountException(string message) : base(message)
        {
        }
    }

    public class AccountNotExistException : CALRIBEX.LANVARO.Security.Principal.AccountException
    {
        public AccountNotExistException() : base("The account does not exist or may not sign in")
        {
        }
    }

    // the caller of a request; the rule: signed in may do everything, anonymous nothing
    public class CurrentUser
    {
        public static CurrentUser FromAccessToken(string accessToken, string deviceId)
        {
            Guid? id = KeyIssuerStore.Find(accessToken, "access");
            User account = id.HasValue && EntityStore.Exists<User>(id.Value) ? EntityStore.Load<User>(id.Value) : null;
            return new CurrentUser { Account = account != null && account.IsAllowedLogin() ? account : null, DeviceID = deviceId };
        }

        public User Account { get; private set; }

        public string DeviceID { get; private set; }

        public bool IsSignedIn => Account != null;

        public bool CanAccessSettings() => IsSignedIn;

        public bool CanArchive(ContentPointer pointer) => IsSignedIn;

        public bool CanCommentToTimeline(ContentPointer pointer) => IsSignedIn;

        public bool CanCustomExport(ContentPointer pointer) => IsSignedIn;

        public bool CanDelete(ContentPointer pointer) => IsSignedIn;

        public bool CanExecute(ContentPointer pointer) => IsSignedIn;

        public bool CanImport(ContentPointer pointer) => IsSignedIn;

        public bool CanInsert(ContentPointer pointer) => IsSignedIn;

        public bool CanInsertAny(ContentPointer pointer) => IsSignedIn;

        public bool CanRead(ContentPointer pointer) => IsSignedIn;

        public bool CanUnArchive(ContentPointer pointer) => IsSignedIn;

        public bool CanUpdate(ContentPointer pointer) => IsSignedIn;

        public bool CanViewTimeline(ContentPointer pointer) => IsSignedIn;

        public bool CanWrite(ContentPointer pointer) => IsSignedIn;

        public void EnsureCanCustomExport(ContentPointer pointer) => Ensure(CanCustomExport(pointer));

        public void EnsureCanExecute(ContentPointer pointer) => Ensure(CanExecute(pointer));

        public void EnsureCanImport(ContentPointer pointer) => Ensure(CanImport(pointer));

        public void EnsureCanRead(ContentPointer pointer) => Ensure(CanRead(pointer));

        private static void Ensure(bool allowed)
        {
            if (!allowed)
            {
                throw new NotAuthenticatedException();
            }
        }

        // the stand-in has no named pre-filters
        public IEnumerable<SubSelection> GetSubSelections(ContentPointer pointer) => Enumerable.Empty<SubSelection>();
    }

    public class NotAuthenticatedException : System.Exception
    {
        public NotAuthenticatedException(string message = "Not signed in") : base(message)
        {
        }
    }

    public class NotAuthorizedException : System.Exception
    {
        public NotAuthorizedException(string message) : base(message)
        {
        }

        public NotAuthorizedException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    // an account; an entity of the model (settings class "user"), so accounts are added through the entity socket;
    // its sign-in methods are kept out of the model
    public class User : IEntity, ISecurityProfile
    {
        private byte[] salt;
        private byte[] hash;

        public Guid ID { get; set; } = Guid.NewGuid();

        public string UserName { get; set; }

        public string MailAddress { get; set; }

        // access policies, comma separated
        public string Profiles { get; set; } = "user";

        public bool Blocked { get; set; }

        // the password must be changed from this date on
        public DateTime? ExpiresOn { get; set; }

        public DateTime? LastSignin { get; set; }

        string ISecurityProfile.Name => UserName;

        public override string ToString() => UserName;

        [Browsable(false)]
        public static User GetByUsername(string username)
        {
            return EntityStore.Query(typeof(User)).Cast<User>().AsEnumerable().FirstOrDefault(i => string.Equals(i.UserName, username, StringComparison.OrdinalIgnoreCase));
        }

        [Browsable(false)]
        public static User GetByUsernameAndPassword(string username, string password)
        {
            User user = GetByUsername(username);
            return user != null && user.hash != null && password != null && CryptographicOperations.FixedTimeEquals(user.hash, Hash(password, user.salt)) ? user : null;
        }

        private static byte[] Hash(string password, byte[] salt) => Rfc2898DeriveBytes.Pbkdf2(password, salt, 10000, HashAlgorithmName.SHA256, 32);

        [Browsable(false)]
        public void ChangePassword(string password)
        {
            salt = RandomNumberGenerator.GetBytes(16);
            hash = Hash(password, salt);
            ExpiresOn = null;
            EntityHelper.Save(this, true);
        }

        public IEnumerable<string> GetProfiles() => (Profiles ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        public ISecurityProfile GetSecurityProfile() => this;

        // initials: "john.doe" -> "JD", "admin" -> "AD"
        public static string GetShortName(string userName)
        {
            string[] parts = (userName ?? "").Split(new[] { ' ', '.', '_', '-', '@' }, StringSplitOptions.RemoveEmptyEntries);
            string letters = parts.Length > 1 ? "" + parts[0][0] + parts[1][0] : parts.Length == 1 ? parts[0].Substring(0, Math.Min(2, parts[0].Length)) : "";
            return letters.ToUpperInvariant();
        }

        public string GetShortName() => GetShortName(UserName);

        public bool IsAllowedLogin() => !Blocked;

        public bool IsAllowedReset() => !Blocked && !string.IsNullOrEmpty(MailAddress);

        // no password set yet, or past its expiry date
        public bool IsExpired() => hash == null || (ExpiresOn.HasValue && ExpiresOn.Value <= DateTime.Now);

        [Browsable(false)]
        public void OnLoginSuccess()
        {
            LastSignin = DateTime.Now;
            EntityHelper.Save(this, true);
        }

        [Browsable(false)]
        public void Recover()
        {
            Mail("recovery token " + KeyIssuerStore.Issue("recovery", ID, KeyIssuerStore.Lifetime));
        }

        [Browsable(false)]
        public void SendOTPToken(int otp)
        {
            Mail("sign-in code " + otp);
        }

        // the stand-in's mail: one line on the console of the host
        private void Mail(string text)
        {
            Console.WriteLine("mail to {0} <{1}>: {2}", UserName, MailAddress, text);
        }
    }

    public class VerificationRequiredException : System.Exception
    {
        public VerificationRequiredException() : base("A verification code was sent")
        {
        }
    }
}

namespace CALRIBEX.LANVARO.Security.KeyIssuer
{
    public class AuthenticationToken
    {
        public AuthenticationToken(string token)
        {
            Token = token;
        }

        public string Token { get; }
    }

    public class GeneratedToken
    {
        public string AccessToken { get; set; }

        // seconds the access token lives
        public int Expires { get; set; }

        public string RefreshToken { get; set; }
    }

    // a NotAuthenticatedException, so the host answers 401
    public class InvalidTokenException : NotAuthenticatedException
    {
        public InvalidTokenException() : base("The token is invalid or expired")
        {
        }
    }

    public static class KeyIssuerStore
    {
        // how long access and recovery tokens live; refresh tokens live 24 times as long
        public static TimeSpan Lifetime { get; set; } = TimeSpan.FromHours(1);

        // type is the kind of subject ("user"); both tokens name the profile's account
        public static GeneratedToken GenerateToken(string type, ISecurityProfile profile)
        {
            return new GeneratedToken
            {
                AccessToken = Issue("access", profile.ID, Lifetime),
                RefreshToken = Issue("refresh", profile.ID, Lifetime * 24),
                Expires = (int)Lifetime.TotalSeconds
            };
        }

        // any unexpired token (access, refresh, recovery) names its account
        public static ISecurityProfile GetSigninInformation(AuthenticationToken token)
        {
            Guid id = Find(token.Token, null) ?? throw new InvalidTokenException();
            return EntityStore.Exists<User>(id) ? EntityStore.Load<User>(id) : null;
        }

        internal static string Issue(string kind, Guid account, TimeSpan lifetime)
        {
            SecurityState state = SecurityState.Current;
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            lock (state)
            {
                foreach (string old in state.Tokens.Where(i => i.Value.Expires <= DateTime.UtcNow).Select(i => i.Key).ToList())
                {
                    state.Tokens.Remove(old);
                }
                state.Tokens[token] = (kind, account, DateTime.UtcNow + lifetime);
            }
            return token;
        }

        // the account a valid token of that kind (any kind where null) names, else null
        internal static Guid? Find(string token, string kind)
        {
            if (string.IsNullOrEmpty(token))
            {
                return null;
            }
            SecurityState state = SecurityState.Current;
            lock (state)
            {
                return state.Tokens.TryGetValue(token, out var entry) && entry.Expires > DateTime.UtcNow && (kind == null || entry.Kind == kind) ? entry.Account : null;
            }
        }
    }
}

namespace CALRIBEX.LANVARO.EntityServices
{
    public static class EntityStoreAdministrator
    {
        // no database: the connection string is not used; the store is the in-memory entity store
        public static void Implement(string connectionString, bool flag, string username, string mailAddress)
        {
            AdapterFactory.IsConfigured = true;
            EntityHelper.Save(new User { UserName = username, MailAddress = mailAddress, Profiles = "administrator" }, true);
            EntityStore.Flush();
        }
    }
}
