/*
 * Drives sign-in, two-factor verification, token renewal, recovery and account rules through the
 * lanvaro socket, each test on its own TestHost. Configured runs the one-time configure call, then
 * sets the admin password with the token it answers; AddUser adds further accounts through the
 * entity socket. Codes and recovery tokens are read back from console output captured by Console,
 * then parsed with Code or a regular expression. One test shortens the static
 * KeyIssuerStore.Lifetime and restores it in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using CALRIBEX.LANVARO;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Security.KeyIssuer;
using CALRIBEX.LANVARO.Security.Principal;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CALRIBEX.LANVARO.UI.Tests
{
    public class SignInTests
    {
        /// <summary>
        /// Arguments for configure: a store entry and the first account, named admin.
        /// </summary>
        private static object Setup => new { configuration = new { store = new { server = "local", name = "db", username = "sa", password = "pw" }, user = new { username = "admin", mailAddress = "admin@example.org" } } };

        // runs the action and returns what it wrote to the console (the stand-in's mail)
        private static string Console(Action action)
        {
            // Console.Out is process-wide; the old writer is kept and put back in finally, so a
            // failing action still leaves the console as it was.
            TextWriter old = System.Console.Out;
            StringWriter writer = new StringWriter();
            // Synchronized serializes writes, so output written from server threads while the
            // request runs does not interleave.
            System.Console.SetOut(TextWriter.Synchronized(writer));
            try
            {
                action();
            }
            finally
            {
                System.Console.SetOut(old);
            }
            return writer.ToString();
        }

        /// <summary>
        /// Takes the last match because each refusal writes a fresh code and only the newest is
        /// valid; with no match, Last throws and the test fails.
        /// </summary>
        private static string Code(string console) => Regex.Matches(console, @"sign-in code (\d+)").Last().Groups[1].Value;

        /// <summary>
        /// configure answers an access token already marked expired (see ConfigureOnce); change
        /// accepts it to set the password, and the same token is then handed back for administrator
        /// calls.
        /// </summary>
        private static string Configured(TestHost host, string password = "Secret-1")
        {
            string token = (string)host.Call("lanvaro", "configure", Setup).Body["accessToken"];
            Assert.Equal(200, host.Call("lanvaro", "change", new { token, password }).Status);
            return token;
        }

        // an account added through the entity socket, as an administrator would; its password set in the host
        private static string AddUser(TestHost host, string admin, string name, string mail, string password)
        {
            // Saving at the empty Guid path creates the user, and the answered body is its new id.
            var (status, id) = host.Call("entity", "save", new { path = "user/" + Guid.Empty, newValues = new { userName = name, mailAddress = mail } }, admin);
            Assert.Equal(200, status);
            // The password is set on the model directly, and the store flushed, before the
            // following HTTP sign-in reads it.
            User.GetByUsername(name).ChangePassword(password);
            EntityStore.Flush();
            return (string)id;
        }

        private static string Name(TestHost host, string token) => (string)host.Call("lanvaro", "getCurrentUser", new { }, token).Body["name"];

        [Fact]
        public void ConfigureOnce()
        {
            using TestHost host = new TestHost();
            Assert.False((bool)host.Call("lanvaro", "getConfiguration", new { }).Body["isConfigured"]);
            var (status, body) = host.Call("lanvaro", "configure", Setup);
            Assert.Equal(200, status);
            Assert.NotEmpty((string)body["accessToken"]);
            Assert.NotEmpty((string)body["refreshToken"]);
            // The configure token is marked expired, unlike the one a normal signin answers (see
            // ChangePasswordThenSignin).
            Assert.True((bool)body["isExpired"]);
            Assert.True((bool)host.Call("lanvaro", "getConfiguration", new { }).Body["isConfigured"]);
            (status, body) = host.Call("lanvaro", "configure", Setup);
            // A second configure is refused with 403 and a fixed message.
            Assert.Equal(403, status);
            Assert.Equal("The application is already configured", (string)body["error"]);
        }

        [Fact]
        public void ChangePasswordThenSignin()
        {
            using TestHost host = new TestHost();
            Configured(host);
            var (status, body) = host.Call("lanvaro", "signin", new { username = "admin", password = "Secret-1" });
            Assert.Equal(200, status);
            Assert.False((bool)body["isExpired"]);
            Assert.Equal("admin", Name(host, (string)body["accessToken"]));
            Assert.NotEmpty((string)body["refreshToken"]);
            Assert.Equal(403, host.Call("lanvaro", "signin", new { username = "admin", password = "wrong" }).Status);
            // A wrong password and an unknown user get the same 403.
            Assert.Equal(403, host.Call("lanvaro", "signin", new { username = "nobody", password = "Secret-1" }).Status);
        }

        [Fact]
        public void TwoFactorCodeBoundToDeviceAndAccount()
        {
            using TestHost host = new TestHost("--enable-2fa");
            AddUser(host, Configured(host), "bob", "bob@example.org", "Bob-1");
            (int Status, JToken Body) answer = default;
            // With 2FA enabled, a correct password answers 401 with VerificationRequiredException
            // and writes a code; answer is assigned inside the lambda because Console returns only
            // the captured text.
            string code = Code(Console(() => answer = host.Call("lanvaro", "signin", new { username = "admin", password = "Secret-1" }, device: "a")));
            Assert.Equal(401, answer.Status);
            Assert.Equal("VerificationRequiredException", (string)answer.Body["type"]);
            // the code works on no other device and for no other account; each refusal sends a new code
            Assert.Equal(401, host.Call("lanvaro", "verifyAccount", new { username = "bob", code }, device: "a").Status);
            Assert.Equal(401, host.Call("lanvaro", "verifyAccount", new { username = "admin", code }, device: "b").Status);
            Assert.Equal(403, host.Call("lanvaro", "verifyAccount", new { username = "nobody", code }, device: "a").Status);
            // Any value other than the real code will do; picking between two fixed values
            // guarantees it differs.
            string wrong = code == "100000" ? "100001" : "100000";
            // The refusal writes a replacement code, and that code is the one that then verifies.
            code = Code(Console(() => answer = host.Call("lanvaro", "verifyAccount", new { username = "admin", code = wrong }, device: "a")));
            Assert.Equal(401, answer.Status);
            answer = host.Call("lanvaro", "verifyAccount", new { username = "admin", code }, device: "a");
            Assert.Equal(200, answer.Status);
            Assert.Equal("admin", Name(host, (string)answer.Body["accessToken"]));
        }

        [Fact]
        public void TokensRenewAndInvalidTokensAnswer401()
        {
            using TestHost host = new TestHost();
            string token = Configured(host);
            JToken tokens = host.Call("lanvaro", "signinWithToken", new { tokenString = token }).Body;
            Assert.Equal("admin", Name(host, (string)tokens["accessToken"]));
            // Each of the three method names accepts the refresh token and answers a new access
            // token for the same account.
            foreach (string method in new[] { "signinWithToken", "refresh", "refreshAccessToken" })
            {
                var (status, body) = host.Call("lanvaro", method, new { tokenString = (string)tokens["refreshToken"] });
                Assert.Equal(200, status);
                Assert.NotEqual((string)tokens["accessToken"], (string)body["accessToken"]);
                Assert.Equal("admin", Name(host, (string)body["accessToken"]));
                // An unparseable token answers 401 on each of them.
                Assert.Equal(401, host.Call("lanvaro", method, new { tokenString = "bogus" }).Status);
            }
        }

        [Fact]
        public void RecoverSetsNewPassword()
        {
            using TestHost host = new TestHost();
            Configured(host);
            (int Status, JToken Body) answer = default;
            // recover answers 200 and writes a recovery token, captured here from the console
            // output.
            string mail = Console(() => answer = host.Call("lanvaro", "recover", new { username = "admin" }));
            Assert.Equal(200, answer.Status);
            string token = Regex.Match(mail, @"mail to admin <admin@example.org>: recovery token (\w+)").Groups[1].Value;
            Assert.Equal(200, host.Call("lanvaro", "change", new { token, password = "New-2" }).Status);
            // Once change has used the recovery token, the old password is refused.
            Assert.Equal(403, host.Call("lanvaro", "signin", new { username = "admin", password = "Secret-1" }).Status);
            Assert.Equal(200, host.Call("lanvaro", "signin", new { username = "admin", password = "New-2" }).Status);
            // Unknown accounts cannot start recovery.
            Assert.Equal(403, host.Call("lanvaro", "recover", new { username = "nobody" }).Status);
        }

        [Fact]
        public void CurrentUserAndAccessPolicies()
        {
            using TestHost host = new TestHost();
            string token = host.SignIn();
            var (status, body) = host.Call("lanvaro", "getCurrentUser", new { }, token);
            Assert.Equal(200, status);
            Assert.Equal("admin", (string)body["name"]);
            Assert.Equal("AD", (string)body["shortName"]);
            Assert.Contains(body["environments"], e => ((string)e["path"]).ToLower() == "customer");
            Assert.Contains(body["settings"], e => ((string)e["path"]).ToLower() == "country");
            Assert.True((bool)body["hasSettings"]);
            string[] apps = body["apps"].Select(a => (string)a["name"]).ToArray();
            // The apps list must match the mapping: analytics appears exactly when a default
            // analytics provider exists, reports exactly when reports exist.
            Assert.Equal(Application.Current.Mapping.Statistics.HasDefaultAnalyticsProvider(), apps.Contains("analytics"));
            Assert.Equal(Application.Current.Mapping.Statistics.HasReports(), apps.Contains("reports"));
            // Either a dashboard exists or the default path falls back to the customer
            // environment.
            Assert.True((bool)body["hasDashboard"] || (string)body["defaultPath"] == "customer");
            Assert.Equal(401, host.Call("lanvaro", "getCurrentUser", new { }).Status);
            // The host configured by SignIn holds a single access policy, covering only admin.
            JToken policy = host.Call("lanvaro", "getAccessPolicies", new { }, token).Body.Single();
            Assert.Equal("administrator", (string)policy["name"]);
            Assert.Equal("admin", (string)policy["userNames"].Single());
        }

        [Fact]
        public void OtherSocketsNeedAToken()
        {
            using TestHost host = new TestHost();
            // Appending a character alters the token, so each socket is checked against both no
            // token and a tampered one.
            string token = host.SignIn() + "0";
            foreach (var socket in host.Application.Mapping.API.Sockets.Where(i => i.Name != "lanvaro"))
            {
                // Empty arguments still give 401, so the token check happens before any argument
                // handling.
                Assert.Equal(401, host.Call(socket.Name, socket.Methods.First(), new { }).Status);
                Assert.Equal(401, host.Call(socket.Name, socket.Methods.First(), new { }, token).Status);
            }
        }

        [Fact]
        public void TokensExpireAndNameOneAccount()
        {
            using TestHost host = new TestHost();
            string admin = host.SignIn();
            string id = AddUser(host, admin, "bob", "bob@example.org", "Bob-1");
            string bob = (string)host.Call("lanvaro", "signin", new { username = "bob", password = "Bob-1" }).Body["accessToken"];
            Assert.Equal("bob", Name(host, bob));
            // signinWithToken with the second account's access token answers a token for that
            // account, not for admin.
            Assert.Equal("bob", Name(host, (string)host.Call("lanvaro", "signinWithToken", new { tokenString = bob }).Body["accessToken"]));
            // change accepts an access token and sets only that account's password; admin's
            // password and token are unaffected.
            Assert.Equal(200, host.Call("lanvaro", "change", new { token = bob, password = "Bob-2" }).Status);
            Assert.Equal(403, host.Call("lanvaro", "signin", new { username = "admin", password = "Bob-2" }).Status);
            Assert.Equal("admin", Name(host, admin));
            // Lifetime is static and shared by all hosts; it is restored in finally, and tests run
            // without parallelization (see TestHost), so no other test sees the 1 second value.
            TimeSpan lifetime = KeyIssuerStore.Lifetime;
            KeyIssuerStore.Lifetime = TimeSpan.FromSeconds(1);
            try
            {
                JToken tokens = host.Call("lanvaro", "signin", new { username = "bob", password = "Bob-2" }).Body;
                // Sleeping 1.5 seconds outlasts the 1 second lifetime, so the access token has
                // expired.
                Thread.Sleep(1500);
                Assert.Equal(401, host.Call("lanvaro", "getCurrentUser", new { }, (string)tokens["accessToken"]).Status);
                // An access token is refused in place of a refresh token, while the refresh token
                // still renews after the access token has expired.
                Assert.Equal(401, host.Call("lanvaro", "refreshAccessToken", new { tokenString = (string)tokens["accessToken"] }).Status);
                Assert.Equal(200, host.Call("lanvaro", "refreshAccessToken", new { tokenString = (string)tokens["refreshToken"] }).Status);
            }
            finally
            {
                KeyIssuerStore.Lifetime = lifetime;
            }
            // a token whose account is gone signs no one in
            Assert.Equal(200, host.Call("entity", "delete", new { path = "user/" + id }, admin).Status);
            // Once the account is deleted, its earlier access token answers 403 on
            // signinWithToken.
            Assert.Equal(403, host.Call("lanvaro", "signinWithToken", new { tokenString = bob }).Status);
        }

        [Fact]
        public void BlockedOrMaillessAccountsAreRefused()
        {
            using TestHost host = new TestHost();
            string admin = host.SignIn();
            string bob = AddUser(host, admin, "bob", "bob@example.org", "Bob-1");
            // This account has no mail address.
            AddUser(host, admin, "eve", null, "Eve-1");
            JToken tokens = host.Call("lanvaro", "signin", new { username = "bob", password = "Bob-1" }).Body;
            // Without a mail address recovery is refused, but password sign-in still works.
            Assert.Equal(403, host.Call("lanvaro", "recover", new { username = "eve" }).Status);
            Assert.Equal(200, host.Call("lanvaro", "signin", new { username = "eve", password = "Eve-1" }).Status);
            // Blocking an account through the entity socket turns sign-in, recovery and refresh
            // into 403, and its existing access token answers 401.
            Assert.Equal(200, host.Call("entity", "save", new { path = "user/" + bob, newValues = new { blocked = true } }, admin).Status);
            Assert.Equal(403, host.Call("lanvaro", "signin", new { username = "bob", password = "Bob-1" }).Status);
            Assert.Equal(403, host.Call("lanvaro", "recover", new { username = "bob" }).Status);
            Assert.Equal(403, host.Call("lanvaro", "refreshAccessToken", new { tokenString = (string)tokens["refreshToken"] }).Status);
            Assert.Equal(401, host.Call("lanvaro", "getCurrentUser", new { }, (string)tokens["accessToken"]).Status);
        }
    }
}
