namespace Print.Shared.Network.Models.Slips
{
    /// <summary>
    /// One slip: its page's address and its print state.
    /// </summary>
    public sealed class SlipItem
    {
        public ulong Id { get; set; }
        public SlipState State { get; set; }
        public bool IsScale { get; set; }
        public string Url { get; set; }
    }
}
