namespace Print.Shared.Common.Service
{
    /// <summary>
    /// Start and stop contract of every service.
    /// </summary>
    public interface IService
    {
        bool IsRunning { get; }

        void Start();
        void Stop();
    }
}
