/*
 * A slip's print progress in order: received, printing, printed.
 */
namespace Print.Shared.Network.Models.Slips
{
    public enum SlipState
    {
        Received,
        Printing,
        Printed
    }
}
