/*
 * Resolves the LANVAROWebApplication module from a TestHost and checks how it picks widgets, views
 * and input controls. Templates are registered partway through each test to show the lookup
 * switching. An exact type and context match wins, then the type without context, then the nearest
 * registered base type, down to the object defaults. Returned names combine template file, context
 * and type, so each assertion shows which registration was chosen.
 */
using CALRIBEX.LANVARO.Mapping;
using CALRIBEX.LANVARO.UI.Module;
using LANVARO.Example.Host.Sample;
using Xunit;

namespace CALRIBEX.LANVARO.UI.Tests
{
    /// <summary>Widget, view and input control lookup of the registered LANVAROWebApplication.</summary>
    public class LookupTests
    {
        [Fact]
        public void WidgetsAndViewsByExactTypeThenContextThenNearestBaseType()
        {
            using (var host = new TestHost())
            {
                var web = host.Application.ResolveModule<LANVAROWebApplication>();
                // Before any registration, VipCustomer falls back to the object form widget.
                Assert.Equal("form_object", web.GetSingleWidget(typeof(VipCustomer)).Name);
                web.RegisterWidget<Customer>("~/template/widget/customer.vue", null, false);
                // A widget registered on Customer now serves VipCustomer, which derives from it.
                Assert.Equal("customer_customer", web.GetSingleWidget(typeof(VipCustomer)).Name);
                web.RegisterWidget<VipCustomer>("~/template/widget/vip.compact.vue", "compact", false);
                Assert.Equal("vip_compact_vipcustomer", web.GetSingleWidget(typeof(VipCustomer), "compact").Name);
                // An unknown context falls back to the context-free widget of the nearest type,
                // and a Customer lookup ignores the compact widget registered only for
                // VipCustomer.
                Assert.Equal("customer_customer", web.GetSingleWidget(typeof(VipCustomer), "other").Name);
                Assert.Equal("customer_customer", web.GetSingleWidget(typeof(Customer), "compact").Name);

                // The object collection widgets include a count context, and an unknown context
                // gives the table.
                Assert.Equal("list-count_object", web.GetCollectionWidget(typeof(Customer), "count").Name);
                Assert.Equal("list-table_object", web.GetCollectionWidget(typeof(Customer), "other").Name);
                web.RegisterCollectionWidget<Customer>("~/template/widget/customers.vue", null, false);
                Assert.Equal("customers_customer", web.GetCollectionWidget(typeof(VipCustomer), null).Name);
                web.RegisterCollectionWidget<Customer>("~/template/widget/customers.compact.vue", "compact", false);
                // A compact collection widget doesn't change the answer for other contexts.
                Assert.Equal("customers_customer", web.GetCollectionWidget(typeof(Customer), "other").Name);

                // String collections have a profile widget, and any other context falls back to
                // list-string.
                Assert.Equal("list-string_profile_string", web.GetPrimaryCollectionWidget(typeof(string), "profile").Name);
                Assert.Equal("list-string_string", web.GetPrimaryCollectionWidget(typeof(string), "other").Name);

                // A type pointer maps to a collection view and a type-plus-id pointer to the
                // widget view; country keeps the object grid after the Customer view is
                // registered.
                Assert.Equal("grid_object", web.GetView(ContentPointer.Parse("vipcustomer")).Name);
                web.RegisterCollectionView<Customer>("~/template/view/customers.vue");
                Assert.Equal("customers_customer", web.GetView(ContentPointer.Parse("vipcustomer")).Name);
                Assert.Equal("grid_object", web.GetView(ContentPointer.Parse("country")).Name);
                Assert.Equal("widget_object", web.GetView(ContentPointer.Parse("vipcustomer/" + System.Guid.NewGuid())).Name);
            }
        }

        [Fact]
        public void InputControlsByFormatWithFallback()
        {
            using (var host = new TestHost())
            {
                var web = host.Application.ResolveModule<LANVAROWebApplication>();
                // An unknown format falls back to the type's plain control, and an entity type has
                // no primary control, so the lookup returns null.
                Assert.EndsWith("/template/input/string.multiline.vue", web.GetPrimaryTypeInputControl(typeof(string), "multiline"));
                Assert.EndsWith("/template/input/string.vue", web.GetPrimaryTypeInputControl(typeof(string), "other"));
                Assert.Null(web.GetPrimaryTypeInputControl(typeof(Customer)));
                // Complex controls are chosen by format alone, with entity.vue as the fallback.
                Assert.EndsWith("/template/input/entity-quick-select.vue", web.GetComplexTypeInputControl("quick-select"));
                Assert.EndsWith("/template/input/entity.vue", web.GetComplexTypeInputControl("other"));
            }
        }
    }
}
