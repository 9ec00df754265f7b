/*
 * Lists the kinds of events passed over the application bus, and whether a login state change came
 * from a login or a logout.
 */
namespace Print.UI.Services.Bus
{
    public enum EventType
    {
        ShowSettings = 0,
        ShowUpdateStatus,
        ExitApplication,
        LoginStateChanged,
        SlipsListUpdated,
        CardEventPosted,
        CardReceived,
        ConfigurationChanged,
        UpdatesReceived,
        UpdatesDataReceived,
        CashierLoginStateChanged
    }

    public enum LoginStateSource
    {
        Login,
        Logout
    }
}
