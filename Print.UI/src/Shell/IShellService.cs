/*
 * Service contract for the tray shell: the UI handle, application state and version, tray and
 * settings flags, the settings, update and startup windows, error and warning messages, yes/no
 * prompts, popups and exit.
 */
using System;
using System.Security.Cryptography;
using Print.Shared.Common.Service;
using Print.UI.Core;
using Print.UI.Services.Local;

namespace Print.UI.Services.Shell
{
	public interface IShellService : IService
	{
		IntPtr UIHandle { get; }
		UIApplicationState State { get; set; }
        Version AppVersion { get; }

		void ExecOnUIHandle(Action action);

        /// <summary>
        /// Set-only: callers can change tray visibility but cannot read it back.
        /// </summary>
        bool IsTrayVisible { set; }
		bool IsTrayMenuEnabled { get; set; }
		bool IsSettingsOpened { get; }

		void OpenSettings();
        void OpenUpdate();
        void OpenStartup();

		void ShowError(string text, string title);
        void ShowWarning(string text, string title);
        bool ShowWarningYesNo(string text, string title);
		void ShowPopup(string title, string text, Action action);
		void Exit();
	}
}
