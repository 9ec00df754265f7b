/*
 * Reasons a network call gave no usable result; None means there was no error.
 */
namespace Print.Shared.Network.Models.Login
{
    public enum NetworkErrorReason
    {
        None,
        Failure,
        InvalidInput,
        NotPosted
    }
}
