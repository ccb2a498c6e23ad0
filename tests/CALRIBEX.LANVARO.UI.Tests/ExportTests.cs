/*
 * Exercises the export socket over HTTP against a fresh test host. The constructor signs in and
 * saves one country and two customers: one with every exported field set and one with only name
 * and city. Each test reads or changes that data through host.Call with the shared token.
 * customExport and namedExport replies are checked as CSV text, while import takes base64 CSV
 * whose effect is read back through the grid and entity sockets.
 */
using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CALRIBEX.LANVARO.UI.Tests
{
    /// <summary>The export socket (customExport, namedExport, import) on the sample customers, signed in over HTTP.</summary>
    public class ExportTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each fact, so every test gets its own host and sample
        /// data, and Dispose releases the host.
        /// </summary>
        private readonly TestHost host = new TestHost();

        private readonly string token;

        private readonly string country;

        private readonly string anna;

        public ExportTests()
        {
            token = host.SignIn();
            // The country id is kept so customers can refer to it and the CSV country column can
            // be compared against it.
            country = Save("country/" + EntityTests.Empty, new { name = "Netherlands", code = "NL" });
            anna = Save("customer/" + EntityTests.Empty, new { name = "Anna", city = "Delft", since = "2020-05-01", kind = 1, tags = new[] { "gold", "north" }, country });
            // This second customer has only name and city, which gives the export a row with empty
            // columns and lets the Bob search below match exactly one row.
            Save("customer/" + EntityTests.Empty, new { name = "Bob", city = "Utrecht" });
        }

        /// <summary>
        /// The save reply body is the new entity's id, which the tests later put into paths and
        /// compare with CSV cells.
        /// </summary>
        private string Save(string path, object newValues) => (string)Ok("entity", "save", new { path, newValues });

        private JToken Ok(string socket, string method, object args)
        {
            var (status, body) = host.Call(socket, method, args, token);
            // On a failing status the assertion message carries the socket, method and reply body.
            Assert.True(status == 200, socket + "." + method + ": " + body);
            return body;
        }

        private JObject Load(string id) => (JObject)Ok("entity", "load", new { path = "customer/" + id });

        public void Dispose() => host.Dispose();

        [Fact]
        public void CustomExport()
        {
            var response = host.Call("export", "customExport", new { path = "customer", query = new { }, columns = new[] { "name", "city", "since", "kind", "tags", "country" } }, token);
            Assert.Equal(200, response.Status);
            // The body is split into trimmed lines, so a trailing newline or carriage returns
            // don't affect the comparisons.
            var lines = ((string)response.Body).Trim().Split('\n').Select(l => l.Trim()).ToList();
            // The header starts with id even though columns doesn't list it, then follows the
            // requested column order.
            Assert.Equal("id,name,city,since,kind,tags,country", lines[0]);
            Assert.Equal(3, lines.Count);
            // Tags are joined with a semicolon, and the reference column holds the country id
            // rather than its name.
            Assert.Contains(lines, l => l.StartsWith(anna + ",Anna,Delft,2020-05-01") && l.Contains("gold;north") && l.EndsWith(country));
            var file = host.Call("export", "customExport", new { path = "customer", query = new { quickSearchString = "Bob" }, columns = new[] { "name" } }, token);
            // The quick search narrows the export to one customer, so the body is the header plus
            // one line.
            Assert.Equal(2, ((string)file.Body).Trim().Split('\n').Length);
            // The download name comes from the Content-Disposition header of the last response and
            // must not contain a slash.
            Assert.DoesNotContain("/", host.Last.Content.Headers.ContentDisposition.FileName);
        }

        [Fact]
        public void NamedExport()
        {
            var (status, body) = host.Call("export", "namedExport", new { pointer = "customer/exportall", querySettings = new { }, values = new { } }, token);
            Assert.Equal(200, status);
            // The named exporter uses ';' and the header Name;Email;City. Removing "Anna" turns
            // her row into ";;Delft\n", and removing ";;Utrecht\n" then "Bob" drops the second row
            // entirely, so the check doesn't depend on row order.
            Assert.Equal("Name;Email;City\n;;Delft\n", ((string)body).Replace("Anna", "").Replace(";;Utrecht\n", "").Replace("Bob", ""));
            Save("customer/" + EntityTests.Empty, new { name = "Zoe; \"Z\"", city = "Den\nHaag" });
            // A value with the separator and quotes is quoted with inner quotes doubled, and an
            // embedded newline stays inside quotes; EndsWith expects the new row last.
            Assert.EndsWith("\n\"Zoe; \"\"Z\"\"\";;\"Den\nHaag\"\n", (string)Ok("export", "namedExport", new { pointer = "customer/exportall", querySettings = new { }, values = new { } }));
        }

        [Fact]
        public void ImportNewAndChanged()
        {
            // Without an id column, every row is created. The country cell accepts a name or an
            // id, an empty since becomes null and empty tags an empty list, as asserted below.
            var created = "name,city,since,kind,tags,country\nCarla,Leiden,2021-02-03,2,a;b,Netherlands\nDirk,Gouda,,0,," + country + "\n";
            Ok("export", "import", new { path = "customer", data = Convert.ToBase64String(Encoding.UTF8.GetBytes(created)) });
            // A change call with an unknown token is refused with 401.
            Assert.Equal(401, host.Call("lanvaro", "change", new { token = "wrong", password = "Secret123" }).Status);
            // With an id column, anna's row changes city and empties country, the row with an
            // unknown id is dropped, and the row with an empty id is created.
            var changed = "id,city,country\n" + anna + ",Rotterdam,\n" + Guid.NewGuid() + ",Nowhere,\n,Haarlem,\n";
            Ok("export", "import", new { path = "customer", data = Convert.ToBase64String(Encoding.UTF8.GetBytes(changed)) });
            var rows = (JArray)Ok("grid", "queryAll", new { path = "customer", settings = new { } });
            // Two constructor customers plus two created rows plus the Haarlem row make 5; the
            // Nowhere row adds nothing.
            Assert.Equal(5, rows.Count);
            Assert.Contains(rows, r => (string)r["properties"]["city"] == "Haarlem");
            // Grid rows carry the name as label next to the id, which Load uses to read the full
            // entity.
            var carla = Load((string)rows.First(r => (string)r["label"] == "Carla")["id"]);
            Assert.Equal("Leiden", (string)carla["city"]);
            Assert.Equal(new DateTime(2021, 2, 3), (DateTime)carla["since"]);
            Assert.Equal(2, (int)carla["kind"]);
            Assert.Equal(new[] { "a", "b" }, carla["tags"].Select(t => (string)t));
            Assert.Equal(country, (string)carla["country"]);
            var dirk = Load((string)rows.First(r => (string)r["label"] == "Dirk")["id"]);
            Assert.Equal(country, (string)dirk["country"]);
            Assert.Equal(JTokenType.Null, dirk["since"].Type);
            Assert.Empty(dirk["tags"]);
            var changedAnna = Load(anna);
            Assert.Equal("Rotterdam", (string)changedAnna["city"]);
            // An empty cell clears the reference instead of leaving it unchanged.
            Assert.Equal(JTokenType.Null, changedAnna["country"].Type);
            Assert.DoesNotContain(rows, r => r.ToString().Contains("Nowhere"));
        }
    }
}
