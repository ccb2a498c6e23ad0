namespace CALRIBEX.LANVARO.UI.Module
{
    /// <summary>
    /// While registered, the audit log of an entity is shown in its timeline.
    /// </summary>
    public class AuditTrailModule : global::CALRIBEX.LANVARO.Module.Module
    {
    }
}
