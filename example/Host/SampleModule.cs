using CALRIBEX.LANVARO.Mapping;

namespace LANVARO.Example.Host
{
    /// <summary>
    /// The sample model of the example host: just enough for every job of the UI module to run on real input.
    /// </summary>
    public class SampleModule : CALRIBEX.LANVARO.Module.Module
    {
        public override void Apply(ApplicationMappingConfiguration mapping)
        {
        }
    }
}
