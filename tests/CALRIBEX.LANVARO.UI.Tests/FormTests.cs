/*
 * Checks the mapping and model sockets against the sample customer model through a signed-in test
 * host. The constructor stores one country and one customer referring to it. The tests then ask
 * for contexts, structures and schema with pointer strings built from those ids. Replies are read
 * with Named, which picks the one item whose name matches, and Ok fails with the socket and reply
 * whenever the status isn't 200.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CALRIBEX.LANVARO.UI.Tests
{
    /// <summary>The mapping and model sockets (contexts, structures, properties, derived types, quick filters, schema).</summary>
    public class FormTests : IDisposable
    {
        private readonly TestHost host = new TestHost();

        private readonly string token;

        private readonly string country;

        private readonly string anna;

        public FormTests()
        {
            token = host.SignIn();
            // A save to EntityTests.Empty creates the entity, and the reply body is its new id.
            country = (string)Ok("entity", "save", new { path = "country/" + EntityTests.Empty, newValues = new { name = "Netherlands" } });
            anna = (string)Ok("entity", "save", new { path = "customer/" + EntityTests.Empty, newValues = new { name = "Anna", email = "anna@example.org", country } });
        }

        private JToken Ok(string socket, string method, object args)
        {
            var (status, body) = host.Call(socket, method, args, token);
            Assert.True(status == 200, socket + "." + method + ": " + body);
            return body;
        }

        /// <summary>
        /// Context calls send the key pointerString, while other methods below send pointer; the
        /// argument name depends on the method.
        /// </summary>
        private JToken Context(string path) => Ok("mapping", "getContext", new { pointerString = path });

        /// <summary>
        /// Single throws if no item or several items carry the name, so a duplicated property fails
        /// the test too.
        /// </summary>
        private static JToken Named(JToken items, string name) => items.Single(i => (string)i["name"] == name);

        public void Dispose() => host.Dispose();

        [Fact]
        public void Contexts()
        {
            // The empty pointer gives the root context, with one environment, the dashboard view
            // and a statistics flag.
            var root = Context("");
            Assert.Equal("customer", (string)Assert.Single(root["environments"])["path"]);
            Assert.EndsWith("dashboard.vue", (string)root["view"]["resourceUrl"]);
            Assert.NotNull(root["hasStatistics"]);

            // A bare type path is a collection context, with the grid view, plural label, the one
            // derived type and the one exporter.
            var collection = Context("customer");
            Assert.False((bool)collection["isInstanceContext"]);
            Assert.EndsWith("grid.vue", (string)collection["view"]["resourceUrl"]);
            Assert.Equal("Customers", (string)collection["label"]);
            Assert.Equal("vipcustomer", (string)Assert.Single(collection["derivedClasses"])["path"]);
            Assert.Equal("Export all", (string)Assert.Single(collection["exporters"])["label"]);
            Assert.True((bool)collection["canInsert"] && (bool)collection["canExport"] && (bool)collection["canImport"]);

            // A type path with an id is an instance context; methods are listed as SendWelcome
            // then ShowOnMap.
            var instance = Context("customer/" + anna);
            Assert.True((bool)instance["isInstanceContext"]);
            Assert.Equal("Anna", (string)instance["label"]);
            Assert.Equal("Active", (string)instance["status"]["label"]);
            Assert.Equal(new[] { "SendWelcome", "ShowOnMap" }, instance["methods"].Select(m => (string)m["path"]));
            Assert.True((bool)instance["canSave"] && (bool)instance["canDelete"] && (bool)instance["canArchive"] && (bool)instance["view"]["isValid"]);

            // The EntityTests.Empty id marks an insert and uses the singular label.
            var inserting = Context("customer/" + EntityTests.Empty);
            Assert.True((bool)inserting["isInserting"]);
            Assert.Equal("Customer", (string)inserting["label"]);

            // A method pointer has no context: ?. turns a null reference into null, and ?? then
            // treats it as JTokenType.Null.
            Assert.Equal(JTokenType.Null, Context("customer/" + anna + "/sendwelcome")?.Type ?? JTokenType.Null);
        }

        [Fact]
        public void Structures()
        {
            // The first item holds the scalar properties, while collections and components such as
            // tags and logo are items of their own.
            var items = Ok("mapping", "getStructure", new { pointer = "customer/" + anna })["items"];
            var properties = items[0]["properties"];
            var name = Named(properties, "name");
            Assert.True((bool)name["isRequired"] && (bool)name["isWritable"]);
            Assert.Equal(100, (int)name["validation"]["maxLength"]);
            var email = Named(properties, "email");
            Assert.Equal("Enter a valid e-mail address", (string)Assert.Single(email["validation"]["rules"])["message"]);
            Assert.Equal("name@example.org", (string)email["example"]);
            var kind = Named(properties, "kind");
            Assert.Equal("enum", (string)kind["type"]);
            Assert.Equal(new[] { "Private", "Business", "Government" }, kind["values"].Select(v => (string)v["label"]));
            Assert.Equal("dynamicenum", (string)Named(properties, "country")["type"]);
            Assert.Equal("country", (string)Named(properties, "country")["bindingPath"]);
            Assert.Equal("datetime", (string)Named(properties, "since")["type"]);
            // availability ties vatNumber to the kind property with the value 1.
            var vat = Named(properties, "vatNumber");
            Assert.Equal("kind", (string)vat["availability"]["property"]);
            Assert.Equal(1, (int)vat["availability"]["value"]);
            Assert.True((bool)Named(items, "tags")["isCollection"]);
            Assert.EndsWith("mediaeditor.vue", (string)Named(items, "logo")["presentationUrl"]);

            // These are narrower queries: the structure at a collection path, a component's
            // properties, and a method's parameter types in declared order.
            Assert.True((bool)Ok("mapping", "getStructureForPath", new { pointer = "customer/" + anna + "/tags" })["isCollection"]);
            Assert.Contains(Ok("mapping", "getStructureForComponent", new { pointerString = "customer/" + anna + "/logo" })["properties"], p => (string)p["name"] == "filename");
            var parameters = Ok("mapping", "getStructureForMethod", new { pointerString = "customer/" + anna + "/sendwelcome" })["items"][0]["properties"];
            Assert.Equal(new[] { "string", "enum", "dynamicenum" }, parameters.Select(p => (string)p["type"]));

            // getProperties reports country by its own type name, where the structure calls it
            // dynamicenum with a bindingPath.
            var all = Ok("mapping", "getProperties", new { pointerString = "customer" });
            Assert.Equal("country", (string)Named(all, "country")["type"]);
            Assert.True((bool)Named(all, "tags")["isCollection"]);
            Assert.Equal("Vip customer", (string)Assert.Single(Ok("mapping", "getDerivedTypes", new { pointer = "customer" }))["label"]);
        }

        [Fact]
        public void Model()
        {
            // Quick filters come in the order Country then Kind, and the first one is a relation
            // to country.
            var filters = Ok("model", "getQuickFilters", new { pointer = "customer" });
            Assert.Equal(new[] { "Country", "Kind" }, filters.Select(f => (string)f["label"]));
            Assert.Equal("country", (string)filters[0]["relation"]["path"]);
            var schema = Ok("model", "getSchema", new { pointer = "customer" });
            Assert.Equal("customer", (string)schema["path"]);
            // Schema property names are capitalised, unlike the names in the structure.
            Assert.Contains(schema["properties"], p => (string)p["name"] == "Tags" && (bool)p["isCollection"]);
        }
    }
}
