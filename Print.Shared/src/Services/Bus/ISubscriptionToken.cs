namespace Print.Shared.Services.Bus
{
    /// <summary>
    /// Names one subscription, to end it with Unsubscribe.
    /// </summary>
    public interface ISubscriptionToken
    {
    }
}
