namespace Print.UI.Resource {
    /// <summary>
    ///   Класс ресурса со строкой и т.д. для локализации.
    /// </summary>
    // Этот класс был автоматически создан StronglyTypedResourceBuilder
    // класс с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX, а затем снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        /// <summary>
        ///   Возврат кэшированного экземпляра ResourceManager, использованного этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Print.UI.Resource.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentCulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Приложение обновлено.
        /// </summary>
        internal static string ApplicationUpdated {
            get {
                return ResourceManager.GetString("ApplicationUpdated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Авторизация.
        /// </summary>
        internal static string Authorization {
            get {
                return ResourceManager.GetString("Authorization", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Автоматический запуск отключен.
        /// </summary>
        internal static string AutostartDisabled {
            get {
                return ResourceManager.GetString("AutostartDisabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Автоматический запуск включен.
        /// </summary>
        internal static string AutostartEnabled {
            get {
                return ResourceManager.GetString("AutostartEnabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выберите способ печати по умолчанию.
        /// </summary>
        internal static string DefaultPrintType {
            get {
                return ResourceManager.GetString("DefaultPrintType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отключить автоматический запуск.
        /// </summary>
        internal static string DisableAutoStart {
            get {
                return ResourceManager.GetString("DisableAutoStart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Включить автоматический запуск.
        /// </summary>
        internal static string EnableAutoStart {
            get {
                return ResourceManager.GetString("EnableAutoStart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неверный логин или пароль. Проверьте данные.
        /// </summary>
        internal static string ErrorMessageLogin {
            get {
                return ResourceManager.GetString("ErrorMessageLogin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Убедитесь, что подключение к интернету активно.
        /// </summary>
        internal static string ErrorMessageNetwork {
            get {
                return ResourceManager.GetString("ErrorMessageNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка.
        /// </summary>
        internal static string ErrorMessageTitle {
            get {
                return ResourceManager.GetString("ErrorMessageTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно выполнить вход.
        /// </summary>
        internal static string FailedToLogin {
            get {
                return ResourceManager.GetString("FailedToLogin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Гравитоном.
        /// </summary>
        internal static string GrayscalePrintType {
            get {
                return ResourceManager.GetString("GrayscalePrintType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Карта вставлена.
        /// </summary>
        internal static string InfoMessageCardInserted {
            get {
                return ResourceManager.GetString("InfoMessageCardInserted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Карта вынута.
        /// </summary>
        internal static string InfoMessageCardRemoved {
            get {
                return ResourceManager.GetString("InfoMessageCardRemoved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на RFID-модуль недоступен. Выполните вход для работы принтера.
        /// </summary>
        internal static string InfoMessageRfidDisabled {
            get {
                return ResourceManager.GetString("InfoMessageRfidDisabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ожидание карты или кассира.
        /// </summary>
        internal static string InfoMessageWaitingForCard {
            get {
                return ResourceManager.GetString("InfoMessageWaitingForCard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вход выполнен.
        /// </summary>
        internal static string LoginnedIn {
            get {
                return ResourceManager.GetString("LoginnedIn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Войти.
        /// </summary>
        internal static string LoginText {
            get {
                return ResourceManager.GetString("LoginText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выйти.
        /// </summary>
        internal static string LogoutText {
            get {
                return ResourceManager.GetString("LogoutText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Монохромный.
        /// </summary>
        internal static string MonochromePrintType {
            get {
                return ResourceManager.GetString("MonochromePrintType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Теперь нужно приложить новую карту.
        /// </summary>
        internal static string RFIDChangeMessage {
            get {
                return ResourceManager.GetString("RFIDChangeMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Служба запущена.
        /// </summary>
        internal static string ServiceStarted {
            get {
                return ResourceManager.GetString("ServiceStarted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Запуск службы.
        /// </summary>
        internal static string ServiceStarting {
            get {
                return ResourceManager.GetString("ServiceStarting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Служба остановлена.
        /// </summary>
        internal static string ServiceStopped {
            get {
                return ResourceManager.GetString("ServiceStopped", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Способ печати по умолчанию.
        /// </summary>
        internal static string StatusDefault {
            get {
                return ResourceManager.GetString("StatusDefault", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Служба остановлена. Печать невозможна..
        /// </summary>
        internal static string StatusOffline {
            get {
                return ResourceManager.GetString("StatusOffline", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Служба запущена и работает.
        /// </summary>
        internal static string StatusOnline {
            get {
                return ResourceManager.GetString("StatusOnline", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ВыходИз контекстного меню панели задач.
        /// </summary>
        internal static string TrayMenuExit {
            get {
                return ResourceManager.GetString("TrayMenuExit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Открыть кассу из контекстного меню панели задач.
        /// </summary>
        internal static string TrayMenuOpenCashier {
            get {
                return ResourceManager.GetString("TrayMenuOpenCashier", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Настройки.
        /// </summary>
        internal static string TrayMenuSettings {
            get {
                return ResourceManager.GetString("TrayMenuSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Текст из контекстного меню панели задач.
        /// </summary>
        internal static string TrayMenuTitle {
            get {
                return ResourceManager.GetString("TrayMenuTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ОбновлениеИз контекстного меню панели задач.
        /// </summary>
        internal static string TrayMenuUpdate {
            get {
                return ResourceManager.GetString("TrayMenuUpdate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Хорошо.
        /// </summary>
        internal static string UpdaterAccept {
            get {
                return ResourceManager.GetString("UpdaterAccept", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполняется установка обновления.
        /// </summary>
        internal static string UpdaterBeginInstalling {
            get {
                return ResourceManager.GetString("UpdaterBeginInstalling", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отмена.
        /// </summary>
        internal static string UpdaterCancel {
            get {
                return ResourceManager.GetString("UpdaterCancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Установлена текущая версия.
        /// </summary>
        internal static string UpdaterCurrentVersion {
            get {
                return ResourceManager.GetString("UpdaterCurrentVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обновление загружено.
        /// </summary>
        internal static string UpdaterDownloaded {
            get {
                return ResourceManager.GetString("UpdaterDownloaded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Загрузка обновления.
        /// </summary>
        internal static string UpdaterDownloading {
            get {
                return ResourceManager.GetString("UpdaterDownloading", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Доступна новая версия {0} приложения.\n\nТекущая версия {1}.\nЖелаете обновить?.
        /// </summary>
        internal static string UpdaterMessageNewVersionText {
            get {
                return ResourceManager.GetString("UpdaterMessageNewVersionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обновление.
        /// </summary>
        internal static string UpdaterMessageNewVersionTitle {
            get {
                return ResourceManager.GetString("UpdaterMessageNewVersionTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Установить версию.
        /// </summary>
        internal static string UpdaterNewVersion {
            get {
                return ResourceManager.GetString("UpdaterNewVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нет обновлений.
        /// </summary>
        internal static string UpdaterNoUpdates {
            get {
                return ResourceManager.GetString("UpdaterNoUpdates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отсутствует подключение к сервису обновления.
        /// </summary>
        internal static string UpdaterServiceNotAvailable {
            get {
                return ResourceManager.GetString("UpdaterServiceNotAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обновление.
        /// </summary>
        internal static string UpdaterTitle {
            get {
                return ResourceManager.GetString("UpdaterTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ожидание кассира.
        /// </summary>
        internal static string WaitingForCashier {
            get {
                return ResourceManager.GetString("WaitingForCashier", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Поле логин пустое. Заполните его и повторите попытку.
        /// </summary>
        internal static string WarningMessageEmptyLogin {
            get {
                return ResourceManager.GetString("WarningMessageEmptyLogin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Поле офис нет пустое. Заполните его и повторите попытку.
        /// </summary>
        internal static string WarningMessageEmptyOfficeId {
            get {
                return ResourceManager.GetString("WarningMessageEmptyOfficeId", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Поле пароль пустое. Заполните его и повторите попытку.
        /// </summary>
        internal static string WarningMessageEmptyPassword {
            get {
                return ResourceManager.GetString("WarningMessageEmptyPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Язык интерфейса будет изменен после перезапуска..
        /// </summary>
        internal static string WarningMessageLanguageChanged {
            get {
                return ResourceManager.GetString("WarningMessageLanguageChanged", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неудачная попытка получения аутентификационных данных..
        /// </summary>
        internal static string WarningMessageLoginWithUuidFailed {
            get {
                return ResourceManager.GetString("WarningMessageLoginWithUuidFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Принтеры не обнаружены. Пожалуйста, проверьте, что принтеры настроены и подключены..
        /// </summary>
        internal static string WarningMessageNoPrintersDetected {
            get {
                return ResourceManager.GetString("WarningMessageNoPrintersDetected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно открыть окно настроек. Проверьте логи консоли и повторите попытку..
        /// </summary>
        internal static string WarningMessageSettingsShowFailed {
            get {
                return ResourceManager.GetString("WarningMessageSettingsShowFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Внимание!.
        /// </summary>
        internal static string WarningMessageTitle {
            get {
                return ResourceManager.GetString("WarningMessageTitle", resourceCulture);
            }
        }
    }
}
