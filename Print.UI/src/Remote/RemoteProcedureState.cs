/*
 * Tracks whether a remote call is running; Finished is zero, so it is the default value.
 */
namespace Print.UI.Services.Remote
{
    public enum RemoteProcedureState
    {
        Finished = 0,
        InProgress = 1
    }
}
