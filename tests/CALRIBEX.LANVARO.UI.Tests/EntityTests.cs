/*
 * Tests that drive the host's entity, grid, dictionary, label and media sockets over HTTP through
 * a TestHost signed in as one account, plus one in-process test of ContentPointer parsing. xUnit
 * builds a new instance per test, so each test gets its own TestHost and its own seed data from
 * the constructor, and Dispose shuts that host down afterwards. Calls that must succeed go through
 * Ok, which asserts status 200 and returns the JSON body. Tests that expect 401 or 404 call
 * host.Call directly. Counts asserted below assume only the seeded records: two customers and one
 * country.
 */
using System;
using System.Linq;
using CALRIBEX.LANVARO.Mapping;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CALRIBEX.LANVARO.UI.Tests
{
    /// <summary>The entity, grid, dictionary and label sockets on the sample model, signed in over HTTP.</summary>
    public class EntityTests : IDisposable
    {
        /// <summary>
        /// Paths ending in this identifier point at a record that is not stored yet (PointerRules
        /// checks IsEmptyIdentifier and not IsStored), so a save to them inserts and answers the
        /// new id.
        /// </summary>
        internal const string Empty = "00000000-0000-0000-0000-000000000000";

        private readonly TestHost host = new TestHost();

        /// <summary>
        /// Sent with every Ok call; leaving it out is how SaveAndLoad provokes the 401.
        /// </summary>
        private readonly string token;

        /// <summary>
        /// Ids of the seeded records, as returned by entity.save.
        /// </summary>
        private readonly string country;

        private readonly string anna;

        /// <summary>
        /// The country is saved first because Anna's values reference its id. Bob gets only a name,
        /// a city and one tag, so searches for "ann" or "bo" each match exactly one customer.
        /// </summary>
        public EntityTests()
        {
            token = host.SignIn();
            country = Save("country/" + Empty, new { name = "Netherlands", code = "NL" });
            anna = Save("customer/" + Empty, new { name = "Anna", email = "anna@example.org", city = "Amsterdam", kind = 1, since = "2020-05-01", tags = new[] { "gold", "north" }, country });
            Save("customer/" + Empty, new { name = "Bob", city = "Utrecht", tags = new[] { "silver" } });
        }

        /// <summary>
        /// Answers the id of the saved record, new or existing.
        /// </summary>
        private string Save(string path, object newValues) => (string)Ok("entity", "save", new { path, newValues });

        /// <summary>
        /// The failing socket, method and response body go into the assertion message, so a failure
        /// shows the server's answer.
        /// </summary>
        private JToken Ok(string socket, string method, object args)
        {
            var (status, body) = host.Call(socket, method, args, token);
            Assert.True(status == 200, socket + "." + method + ": " + body);
            return body;
        }

        // entity.load answers a dictionary keyed by property name: read it without regard to case
        private JObject Load(string path) => new JObject(((JObject)Ok("entity", "load", new { path })).Properties().Select(p => new JProperty(p.Name.ToLowerInvariant(), p.Value)));

        public void Dispose() => host.Dispose();

        /// <summary>
        /// After the first save, a second save carrying only city returns the same id and changes
        /// the city. The empty id loads a fresh record whose name is null. An unknown id gives 404,
        /// and a request without the token gives 401.
        /// </summary>
        [Fact]
        public void SaveAndLoad()
        {
            var loaded = Load("customer/" + anna);
            Assert.Equal("Anna", (string)loaded["name"]);
            Assert.Equal("anna@example.org", (string)loaded["email"]);
            Assert.Equal(1, (int)loaded["kind"]);
            Assert.Equal(new DateTime(2020, 5, 1), (DateTime)loaded["since"]);
            Assert.Equal(country, (string)loaded["country"]);
            Assert.Equal(new[] { "gold", "north" }, loaded["tags"].Select(t => (string)t));
            Assert.Equal(anna, Save("customer/" + anna, new { city = "Haarlem" }));
            Assert.Equal("Haarlem", (string)Load("customer/" + anna)["city"]);
            var fresh = Load("customer/" + Empty);
            Assert.Equal(JTokenType.Null, fresh["name"].Type);
            Assert.Equal(404, host.Call("entity", "load", new { path = "customer/" + Guid.NewGuid() }, token).Status);
            Assert.Equal(401, host.Call("entity", "load", new { path = "customer/" + anna }).Status);
        }

        /// <summary>
        /// Archiving drops Anna out of entity.count (2 to 1), but grid.load still finds her with
        /// status "Archived". After unArchive her status reads "Active" again. Deleting her leaves
        /// Bob alone in the count and makes load answer 404.
        /// </summary>
        [Fact]
        public void CountDeleteArchive()
        {
            Assert.Equal(2, (int)Ok("entity", "count", new { path = "customer" }));
            Ok("entity", "archive", new { path = "customer/" + anna });
            Assert.Equal("Archived", (string)Ok("grid", "load", new { path = "customer/" + anna })["status"]["label"]);
            Assert.Equal(1, (int)Ok("entity", "count", new { path = "customer" }));
            Ok("entity", "unArchive", new { path = "customer/" + anna });
            Assert.Equal("Active", (string)Ok("grid", "load", new { path = "customer/" + anna })["status"]["label"]);
            Ok("entity", "delete", new { path = "customer/" + anna });
            Assert.Equal(1, (int)Ok("entity", "count", new { path = "customer" }));
            Assert.Equal(404, host.Call("entity", "load", new { path = "customer/" + anna }, token).Status);
        }

        /// <summary>
        /// A method invoked on a record path changes that record: sendwelcome sets kind to 2, adds
        /// "welcome" to the tags and answers type 2 with Anna's id. showonmap answers type 3 with a
        /// URL built from her city. exportall, invoked on the collection path, answers type 1 with
        /// a filename.
        /// </summary>
        [Fact]
        public void Invoke()
        {
            var redirect = Ok("entity", "invoke", new { path = "customer/" + anna + "/sendwelcome", values = new { subject = "welcome", kind = 2, country } });
            Assert.Equal(2, (int)redirect["type"]);
            Assert.Equal(anna, (string)redirect["result"]);
            var loaded = Load("customer/" + anna);
            Assert.Equal(2, (int)loaded["kind"]);
            Assert.Contains("welcome", loaded["tags"].Select(t => (string)t));
            var url = Ok("entity", "invoke", new { path = "customer/" + anna + "/showonmap", values = new { } });
            Assert.Equal(3, (int)url["type"]);
            Assert.Equal("https://www.openstreetmap.org/search?query=Amsterdam", (string)url["result"]);
            var binary = Ok("entity", "invoke", new { path = "customer/exportall", values = new { } });
            Assert.Equal(1, (int)binary["type"]);
            Assert.Equal("customers.csv", (string)binary["result"]["filename"]);
        }

        [Fact]
        public void Grid()
        {
            // The id of the uploaded file is saved as Anna's logo, so the grid row below carries a
            // non-empty base64 thumbnail.
            string logo = (string)Ok("media", "drop", new { filename = "logo.png", data = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==" })["id"];
            Save("customer/" + anna, new { logo });
            // "ann" matches only Anna. Her row carries a mailto preview link built from her email,
            // and the country property shows the referenced country's name rather than its id.
            var rows = Ok("grid", "query", new { path = "customer", settings = new { quickSearchString = "ann", take = 10 } });
            var row = Assert.Single(rows);
            Assert.Equal(anna, (string)row["id"]);
            Assert.Equal("Anna", (string)row["label"]);
            Assert.Equal("customer/" + anna, (string)row["path"]);
            Assert.Equal("Active", (string)row["status"]["label"]);
            Assert.Equal("mailto:anna@example.org", (string)row["previewUrl"]);
            Assert.NotEmpty(Convert.FromBase64String((string)row["thumbnail"]));
            Assert.Equal("Amsterdam", (string)row["properties"]["city"]);
            Assert.Equal("Netherlands", (string)row["properties"]["country"]);
            // Take 1 after skipping 1 gives Bob, so the grid lists Anna first.
            Assert.Equal("Bob", (string)Assert.Single(Ok("grid", "query", new { path = "customer", settings = new { take = 1, skip = 1 } }))["label"]);
            Assert.Equal(2, Ok("grid", "queryAll", new { path = "customer", query = new { } }).Count());
            Assert.Equal(2, (int)Ok("grid", "countAll", new { path = "customer", settings = new { } }));
            Assert.Equal(1, (int)Ok("grid", "count", new { path = "customer", settings = new { quickSearchString = "bob" } }));
            Assert.Equal("Anna", (string)Ok("grid", "load", new { path = "customer/" + anna })["label"]);
            Assert.Equal("Netherlands", (string)Assert.Single(Ok("grid", "loadMultiple", new { path = "country", ids = new[] { country } }))["label"]);
            // The options describe the customer class: label, feature flags and the extra "since"
            // column typed as datetime.
            var options = Ok("grid", "options", new { path = "customer" });
            Assert.Equal("Customer", (string)options["label"]);
            Assert.True((bool)options["hasStatus"] && (bool)options["hasPreviewUrl"] && (bool)options["hasImage"] && (bool)options["isSearchable"] && (bool)options["isNavigatable"]);
            Assert.Contains(options["additionalColumns"], c => (string)c["name"] == "since" && (string)c["type"] == "datetime");
            // "an" matches records of both classes, Anna and Netherlands; the results are grouped
            // under the labels "Customers" and "Country", in that order.
            var found = Ok("grid", "globalQuery", new { searchString = "an" });
            Assert.True((bool)found["hasResults"]);
            Assert.Equal(new[] { "Customers", "Country" }, found["results"].Select(r => (string)r["label"]));
        }

        /// <summary>
        /// Dictionary load and loadMultiple take ids without a class path, so one call can return
        /// Anna and the country together.
        /// </summary>
        [Fact]
        public void Dictionary()
        {
            var item = Ok("dictionary", "load", new { id = anna });
            Assert.Equal("Anna", (string)item["label"]);
            Assert.Equal("customer", (string)item["icon"]);
            Assert.Equal("customer/" + anna, (string)item["path"]);
            Assert.Equal("Active", (string)item["status"]["label"]);
            Assert.Equal(2, Ok("dictionary", "loadMultiple", new { ids = new[] { anna, country } }).Count());
            Assert.Equal("Bob", (string)Assert.Single(Ok("dictionary", "query", new { path = "customer", searchString = "bo" }))["label"]);
            Assert.Equal(2, Ok("dictionary", "queryAll", new { path = "customer", query = new { } }).Count());
            Assert.Equal(2, (int)Ok("dictionary", "count", new { path = "customer", settings = new { } }));
            Assert.Equal(1, (int)Ok("dictionary", "countAll", new { path = "country", settings = new { } }));
        }

        /// <summary>
        /// For the reference property country, suggestions carry the referenced record's label. For
        /// city and tags they carry the distinct stored values, and tags are flattened across
        /// customers.
        /// </summary>
        [Fact]
        public void LabelSuggestions()
        {
            Assert.Equal(new[] { "Netherlands" }, Ok("label", "query", new { path = "customer", property = "country", searchString = "neth" }).Select(i => (string)i["label"]));
            Assert.Equal(new[] { "Amsterdam", "Utrecht" }, Ok("label", "query", new { path = "customer", property = "city", searchString = "" }).Select(i => (string)i["value"]));
            Assert.Equal(new[] { "gold", "north", "silver" }, Ok("label", "query", new { path = "customer", property = "tags", searchString = "" }).Select(i => (string)i["value"]));
            // Carla repeats Anna's city and a tag. "am" still yields a single "Amsterdam", so
            // duplicates are merged. "L" yields "gold" and "silver" but not "north", so matching
            // ignores case.
            Save("customer/" + Empty, new { name = "Carla", city = "Amsterdam", tags = new[] { "gold" } });
            Assert.Equal(new[] { "Amsterdam" }, Ok("label", "query", new { path = "customer", property = "city", searchString = "am" }).Select(i => (string)i["value"]));
            Assert.Equal(new[] { "gold", "silver" }, Ok("label", "query", new { path = "customer", property = "tags", searchString = "L" }).Select(i => (string)i["value"]));
        }

        [Fact]
        public void PointerRules()
        {
            // Lowercase paths of each shape (collection, record, new record, property, method)
            // print back exactly as given.
            foreach (string path in new[] { "customer", "customer/" + anna, "customer/" + Empty, "customer/" + anna + "/tags", "customer/" + anna + "/sendwelcome" })
            {
                Assert.Equal(path, ContentPointer.Parse(path).ToString());
            }
            // A capitalized class name parses to a collection pointer with no identifier.
            var collection = ContentPointer.Parse("Customer");
            Assert.True(collection.IsCollectionPointer && !collection.HasIdentifier);
            var inserting = ContentPointer.Parse("customer/" + Empty);
            Assert.True(inserting.IsEmptyIdentifier && !inserting.IsStored && !inserting.IsCollectionPointer);
            // A collection property of a stored record is a collection pointer with primary
            // mapping, and its navigation path keeps the casing it was written with.
            var tags = ContentPointer.Parse("customer/" + anna + "/Tags");
            Assert.True(tags.IsCollectionPointer && tags.IsStored && tags.MappingType == MappingType.Primary);
            Assert.Equal("Tags", tags.NavigationPath.ToString());
            // From a method pointer, GetParentPointer goes back to the record, and
            // GetPointer("country") resolves to the country class.
            var method = ContentPointer.Parse("customer/" + anna + "/sendwelcome");
            Assert.Equal(MappingType.Method, method.MappingType);
            Assert.Equal("customer/" + anna, method.GetParentPointer().ToString());
            Assert.Equal("country", method.GetPointer("country").NavigationClass.Path.ToString());
        }
    }
}
