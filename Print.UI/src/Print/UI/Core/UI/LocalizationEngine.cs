using System.Globalization;

namespace Print.UI.Core.UI
{
  public static class LocalizationEngine
  {
    /// <summary>
    /// The language the program's texts are shown in.
    /// </summary>
    public static CultureInfo CurrentLanguage
    {
      get { return CultureInfo.CurrentUICulture; }
    }
  }
}
