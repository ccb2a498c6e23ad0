using CALRIBEX.LANVARO.Model.Summary;

namespace CALRIBEX.LANVARO.UI.Module
{
    /// <summary>
    /// Fills the dashboard of a user profile.
    /// </summary>
    public interface IDashboardContentProvider
    {
        void SetDetails(DashboardData details);
    }
}
