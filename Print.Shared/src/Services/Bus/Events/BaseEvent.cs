namespace Print.Shared.Services.Bus.Events
{
    /// <summary>
    /// An event passed over the bus: who sent it and its kind.
    /// </summary>
    public abstract class BaseEvent
    {
        protected BaseEvent(object sender, int type)
        {
            Sender = sender;
            Type = type;
        }

        public object Sender { get; private set; }
        public int Type { get; private set; }
    }
}
