using CALRIBEX.LANVARO.Mapping;
using LANVARO.Example.Host.Sample;

namespace LANVARO.Example.Host
{
    /// <summary>
    /// The sample model of the example host: just enough for every job of the UI module to run on real input.
    /// </summary>
    public class SampleModule : CALRIBEX.LANVARO.Module.Module
    {
        public override void Apply(ApplicationMappingConfiguration mapping)
        {
            // model: customers (a module of the menu), their derived type, countries (settings)
            mapping.Model.RegisterEntity<Customer>("Customers", globalSearch: true, icon: "customer");
            mapping.Model.RegisterEntity<VipCustomer>();
            mapping.Model.RegisterEntity<Country>(settings: true, globalSearch: true, icon: "country");

            // jobs: the welcome package, run hourly by a process
            mapping.Application.RegisterProcess<WelcomePackage>(System.TimeSpan.FromHours(1));

            // statistics and reports: customers per city report, customer statistics and analytics, the administrator's dashboard
            SampleStatistics.Register(mapping);
        }
    }
}
