using System.Linq;
using CALRIBEX.LANVARO.Mapping;
using CALRIBEX.LANVARO.Model;

namespace LANVARO.Example.Host.Sample
{
    /// <summary>
    /// Sample package: tags each customer not tagged yet with "welcomed". SampleModule runs it hourly as a process.
    /// </summary>
    public class WelcomePackage : IPackage
    {
        public void Run()
        {
            foreach (Customer customer in EntityStore.Query<Customer>().Where(i => !i.Tags.Contains("welcomed")).ToList())
            {
                customer.Tags.Add("welcomed");
                EntityHelper.Save(customer, true);
            }
        }
    }
}
