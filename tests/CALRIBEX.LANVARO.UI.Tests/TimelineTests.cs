/*
 * Integration tests for the timeline socket, run against a fresh TestHost per test instance. The
 * constructor signs in, creates a customer and then edits it, after which the tests expect two
 * audit entries on its timeline. The tests post comments, read the timeline back and check order,
 * ownership flags, deletion rules and the mapping context flags. A helper creates and signs in a
 * second user from the recovery mail written to the console.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CALRIBEX.LANVARO.UI.Tests
{
    /// <summary>The timeline socket with the audit trail of the sample customer, signed in over HTTP.</summary>
    public class TimelineTests : IDisposable
    {
        private readonly TestHost host = new TestHost();

        private readonly string token;

        private readonly string customer;

        public TimelineTests()
        {
            token = host.SignIn();
            // Saving on the EntityTests.Empty path creates a new customer; the returned body is
            // its id, and every pointer below is built as "customer/" plus that id.
            customer = (string)Ok("entity", "save", new { path = "customer/" + EntityTests.Empty, newValues = new { name = "Anna" } }, token);
            // This second save on the same customer is why PostAndGetTimeline expects two non-user
            // audit entries.
            Ok("entity", "save", new { path = "customer/" + customer, newValues = new { city = "Delft" } }, token);
        }

        /// <summary>
        /// Returns the body only when the status is 200, and otherwise fails the test with socket,
        /// method and body in the message; as_ is the access token, or null for calls made before
        /// signing in.
        /// </summary>
        private JToken Ok(string socket, string method, object args, string as_)
        {
            var (status, body) = host.Call(socket, method, args, as_);
            Assert.True(status == 200, socket + "." + method + ": " + body);
            return body;
        }

        public void Dispose() => host.Dispose();

        [Fact]
        public void PostAndGetTimeline()
        {
            Ok("timeline", "post", new { pointer = "customer/" + customer, comment = "first" }, token);
            Ok("timeline", "post", new { pointer = "customer/" + customer, comment = "second" }, token);
            var timeline = (JArray)Ok("timeline", "getTimeline", new { pointer = "customer/" + customer }, token);
            var comments = timeline.Where(i => (bool)i["isUserEntry"]).ToList();
            // Newest first: "second" was posted after "first", so it must come before it.
            Assert.Equal(new[] { "second", "first" }, comments.Select(i => (string)i["comment"]));
            Assert.All(comments, i => Assert.True((bool)i["canDelete"]));
            Assert.Equal("admin", (string)comments[0]["userName"]);
            Assert.False(string.IsNullOrEmpty((string)comments[0]["userShortName"]));
            var audit = timeline.Where(i => !(bool)i["isUserEntry"]).ToList();
            Assert.Equal(2, audit.Count);
            Assert.All(audit, i => Assert.Equal("admin", (string)i["userName"]));
            var dates = timeline.Select(i => (DateTime)i["date"]).ToList();
            // The whole timeline, comments and audit entries mixed, must already be sorted by
            // date, newest first.
            Assert.Equal(dates.OrderByDescending(d => d), dates);
            var context = Ok("mapping", "getContext", new { pointerString = "customer/" + customer }, token);
            Assert.True((bool)context["hasTimeline"]);
            Assert.True((bool)context["canCommentToTimeline"]);
        }

        [Fact]
        public void RemoveOnlyOwnComments()
        {
            Ok("timeline", "post", new { pointer = "customer/" + customer, comment = "mine" }, token);
            // At this point "mine" is the only user entry, so the first one found is its id.
            var id = (string)((JArray)Ok("timeline", "getTimeline", new { pointer = "customer/" + customer }, token)).First(i => (bool)i["isUserEntry"])["id"];
            var other = SignInSecondAccount();
            Ok("timeline", "post", new { pointer = "customer/" + customer, comment = "theirs" }, other);
            var theirs = (JArray)Ok("timeline", "getTimeline", new { pointer = "customer/" + customer }, token);
            Assert.False((bool)theirs.First(i => (string)i["comment"] == "theirs")["canDelete"]);
            // The first account tries to delete the second account's comment; this must be refused
            // with the specific error text, not just any failure.
            var (status, body) = host.Call("timeline", "remove", new { id = (string)theirs.First(i => (string)i["comment"] == "theirs")["id"] }, token);
            Assert.NotEqual(200, status);
            Assert.Equal("You are not allowed to delete this message", (string)body["error"]);
            Ok("timeline", "remove", new { id }, token);
            Assert.DoesNotContain(((JArray)Ok("timeline", "getTimeline", new { pointer = "customer/" + customer }, token)), i => (string)i["comment"] == "mine");
            // An id that matches no entry gives 404 rather than the permission error.
            Assert.Equal(404, host.Call("timeline", "remove", new { id = Guid.NewGuid() }, token).Status);
        }

        // a second account, made through the user settings class; its password is set through the recovery mail on the console
        private string SignInSecondAccount()
        {
            Ok("entity", "save", new { path = "user/" + EntityTests.Empty, newValues = new { userName = "bert", mailAddress = "bert@example.org" } }, token);
            // Console output goes to a StringWriter so the recovery mail can be read back; the
            // finally block restores it even if recover fails.
            var console = Console.Out;
            var mail = new StringWriter();
            Console.SetOut(mail);
            try
            {
                Ok("lanvaro", "recover", new { username = "bert" }, null);
            }
            finally
            {
                Console.SetOut(console);
            }
            // The text after "recovery token" in the captured mail is the token that change needs.
            var recovery = Regex.Match(mail.ToString(), @"recovery token (\S+)").Groups[1].Value;
            Ok("lanvaro", "change", new { token = recovery, password = "Bert-secret-1" }, null);
            return (string)Ok("lanvaro", "signin", new { username = "bert", password = "Bert-secret-1" }, null)["accessToken"];
        }
    }
}
