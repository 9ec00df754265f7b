/*
 * The server's login reply as parsed by Json.NET. Missing properties keep their defaults, so a
 * missing IsSuccess reads as false.
 */
namespace Print.Shared.Network.Responses
{
    public sealed class LoginResponse
    {
        public bool IsSuccess { get; set; }
        public bool IsCardEnabled { get; set; }
        public int AccountId { get; set; }
        public int OfficeId { get; set; }
        public ulong TimeStamp { get; set; }
        public string Session { get; set; }
    }
}
