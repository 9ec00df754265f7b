/*
 * Tells an update-data download whether to handle the data now or later.
 */
namespace Print.UI.Services.Bus.NetworkEvents
{
    /// <summary>
    /// Types of updating
    /// </summary>
    public enum UpdateType
    {
        Now,
        Delayed
    }
}
