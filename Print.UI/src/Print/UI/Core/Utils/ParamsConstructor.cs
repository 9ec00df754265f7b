/*
 * Reads the default AppConfig on every call, so the parameters carry whatever account, password
 * and office were last stored there, such as after a login; timestamp and withDelay pass through
 * unchanged.
 */
using Print.Shared.Config;
using Print.UI.Services.Remote.RemoteParams;

namespace Print.UI.Core.Utils
{
  /// <summary>
  /// Builds request parameters from the credentials in AppConfig.
  /// </summary>
  public static class ParamsConstructor
  {
    public static GetSlipsParams GetSlipsParams(ulong timestamp)
    {
      var config = AppConfig.Instance.Default;
      return new GetSlipsParams(config.AccountId, config.Password, config.OfficeId, timestamp);
    }

    public static LoginParams GetLoginParams(bool withDelay)
    {
      var config = AppConfig.Instance.Default;
      return new LoginParams(config.AccountId, config.Password, config.OfficeId, withDelay);
    }
  }
}
