// Stand-in for the LANVARO host: a plain, in-memory replacement of the host types this module calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CALRIBEX.LANVARO.API;
using CALRIBEX.LANVARO.API.Request;
using CALRIBEX.LANVARO.EntityServices.MQL;
using CALRIBEX.LANVARO.Model.ImageProcessing;
using CALRIBEX.LANVARO.Config;
using CALRIBEX.LANVARO.Mapping;
using CALRIBEX.LANVARO.Mapping.Schema;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Attribute;
using CALRIBEX.LANVARO.Security;
using CALRIBEX.LANVARO.Security.Principal;
using CALRIBEX.LANVARO.Statistics;

namespace CALRIBEX.LANVARO.Security
{
    public interface ISecurityProfile
    {
        Guid ID { get; }

        bool IsAllowedLogin();

        string Name { get; }
    }

    public static class OTPStore
    {
        public static int Generate(string deviceId, Guid userId)
        {
            throw new NotImplementedException();
        }

        public static bool IsValid(string deviceId, Guid userId, int code)
        {
            throw new NotImplementedException();
        }

        public static void Remove(string deviceId, Guid userId)
        {
            throw new NotImplementedException();
        }
    }

    public class SubSelection
    {
        public string Label { get; set; }

        public string Name { get; set; }
    }

    public class UserProfileInformation
    {

    }
}

namespace CALRIBEX.LANVARO.Security.Principal
{
    public class AccountException : System.Exception
    {

    }

    public class AccountNotExistException : CALRIBEX.LANVARO.Security.Principal.AccountException
    {

    }

    public class CurrentUser
    {
        public User Account { get; set; }

        public bool CanAccessSettings()
        {
            throw new NotImplementedException();
        }

        public bool CanArchive(ContentPointer pointer)
        {
            throw new NotImplementedException();
        }

        public bool CanCommentToTimeline(ContentPointer pointer)
        {
            throw new NotImplementedException();
        }

        public bool CanCustomExport(ContentPointer pointer)
        {
            throw new NotImplementedException();
        }

        public bool CanDelete(ContentPointer pointer)
        {
            throw new NotImplementedException();
        }

        public bool CanExecute(ContentPointer pointer)
        {
            throw new NotImplementedException();
        }

        public bool CanImport(ContentPointer pointer)
        {
            throw new NotImplementedException();
        }

        public bool CanInsert(ContentPointer pointer)
        {
            throw new NotImplementedException();
        }

        public bool CanInsertAny(ContentPointer pointer)
        {
            throw new NotImplementedException();
        }

        public bool CanRead(ContentPointer pointer)
        {
            throw new NotImplementedException();
        }

        public bool CanUnArchive(ContentPointer pointer)
        {
            throw new NotImplementedException();
        }

        public bool CanUpdate(ContentPointer pointer)
        {
            throw new NotImplementedException();
        }

        public bool CanViewTimeline(ContentPointer pointer)
        {
            throw new NotImplementedException();
        }

        public bool CanWrite(ContentPointer pointer)
        {
            throw new NotImplementedException();
        }

        public string DeviceID { get; set; }

        public void EnsureCanCustomExport(ContentPointer pointer)
        {
            throw new NotImplementedException();
        }

        public void EnsureCanExecute(ContentPointer pointer)
        {
            throw new NotImplementedException();
        }

        public void EnsureCanImport(ContentPointer pointer)
        {
            throw new NotImplementedException();
        }

        public void EnsureCanRead(ContentPointer pointer)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<SubSelection> GetSubSelections(ContentPointer pointer)
        {
            throw new NotImplementedException();
        }

        public bool IsSignedIn { get; set; }
    }

    public class NotAuthenticatedException : System.Exception
    {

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

    public class User
    {
        public void ChangePassword(string password)
        {
            throw new NotImplementedException();
        }

        public static User GetByUsername(string username)
        {
            throw new NotImplementedException();
        }

        public static User GetByUsernameAndPassword(string username, string password)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<string> GetProfiles()
        {
            throw new NotImplementedException();
        }

        public ISecurityProfile GetSecurityProfile()
        {
            throw new NotImplementedException();
        }

        public static string GetShortName(string userName)
        {
            throw new NotImplementedException();
        }

        public string GetShortName()
        {
            throw new NotImplementedException();
        }

        public Guid ID { get; set; }

        public bool IsAllowedLogin()
        {
            throw new NotImplementedException();
        }

        public bool IsAllowedReset()
        {
            throw new NotImplementedException();
        }

        public bool IsExpired()
        {
            throw new NotImplementedException();
        }

        public void OnLoginSuccess()
        {
            throw new NotImplementedException();
        }

        public void Recover()
        {
            throw new NotImplementedException();
        }

        public void SendOTPToken(int otp)
        {
            throw new NotImplementedException();
        }

        public string UserName { get; set; }
    }

    public class VerificationRequiredException : System.Exception
    {

    }
}

namespace CALRIBEX.LANVARO.Security.KeyIssuer
{
    public class AuthenticationToken
    {
        public AuthenticationToken(string token)
        {
        }
    }

    public class GeneratedToken
    {
        public string AccessToken { get; set; }

        public int Expires { get; set; }

        public string RefreshToken { get; set; }
    }

    public class InvalidTokenException : System.Exception
    {

    }

    public static class KeyIssuerStore
    {
        public static GeneratedToken GenerateToken(string type, ISecurityProfile profile)
        {
            throw new NotImplementedException();
        }

        public static ISecurityProfile GetSigninInformation(AuthenticationToken token)
        {
            throw new NotImplementedException();
        }
    }
}

namespace CALRIBEX.LANVARO.EntityServices
{
    public static class EntityStoreAdministrator
    {
        public static void Implement(string connectionString, bool flag, string username, string mailAddress)
        {
            throw new NotImplementedException();
        }
    }
}
