using System.Collections.Generic;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Valvavel.Bootstrapper.Engine;
using Valvavel.Bootstrapper.UI.Common.BaseClasses;

namespace Valvavel.Bootstrapper.UI.Common
{
    /// <summary>
    /// Walks the main window's installation pages, or its maintenance pages in maintenance mode,
    /// skipping every page whose HasToBeShown is false, and shows the progress, success and error
    /// pages.
    /// </summary>
    public class StateMachine
    {
        private readonly MainWindowBase _mainWindow;
        private readonly InstallationMode _mode;
        private readonly Settings _settings;
        private PageBase _currentPage;
        private int _currentIndex = -1;
        private bool _noErrorOnBlock;

        public StateMachine(MainWindowBase mainWindow, InstallationMode mode, Settings settings)
        {
            _mainWindow = mainWindow;
            _mode = mode;
            _settings = settings;
        }

        /// <summary>
        /// The window builds its page lists after the state machine, so they are read on each use.
        /// </summary>
        private IList<PageBase> Pages
        {
            get { return _mode == InstallationMode.Maintenance ? _mainWindow.MaintenancePages : _mainWindow.InstallationPages; }
        }

        public PageBase CurrentPage => _currentPage;

        /// <summary>
        /// A blocked installation normally ends on the error page at once; after this call its pages
        /// are walked like any other, so a page can tell the user what blocks it.
        /// </summary>
        public void InitializeNoErrorOnBlock()
        {
            _noErrorOnBlock = true;
        }

        public void SetFirstPage()
        {
            if ((_mode == InstallationMode.Blocked || _mode == InstallationMode.BlockedAddOn) && !_noErrorOnBlock)
            {
                InstallationEngine.Log(LogLevel.Standard, "installation is blocked (" + _mode + ")");
                SetInstallationErrorPage(1625, LaunchAction.Install);
                return;
            }

            int index = FindShownPage(-1, 1);
            if (index < 0)
            {
                InstallationEngine.Log(LogLevel.Standard, "no page has to be shown");
                return;
            }
            ShowPage(index);
        }

        public void SetNextPage()
        {
            if (!ValidatePage())
            {
                return;
            }
            int index = FindShownPage(_currentIndex, 1);
            if (index >= 0)
            {
                ShowPage(index);
            }
        }

        public void SetPreviousPage()
        {
            int index = FindShownPage(_currentIndex, -1);
            if (index >= 0)
            {
                ShowPage(index);
            }
        }

        public bool HasNextPage(PageBase page)
        {
            return FindShownPage(Pages.IndexOf(page), 1) >= 0;
        }

        public bool HasPreviousPage(PageBase page)
        {
            int index = Pages.IndexOf(page);
            return index > 0 && FindShownPage(index, -1) >= 0;
        }

        /// <summary>
        /// Validates the current page; a failed validation is handed back to the page.
        /// </summary>
        public bool ValidatePage()
        {
            if (_currentPage == null)
            {
                return true;
            }
            bool valid = _currentPage.Validate();
            if (!valid)
            {
                _currentPage.OnValidationFailed();
            }
            return valid;
        }

        public void SetInstallationPage(LaunchAction action)
        {
            ShowSpecialPage(_mainWindow.InstallationProgressPage, action);
        }

        public void SetDownloadPage(LaunchAction action)
        {
            ShowSpecialPage(_mainWindow.DownloadProgressPage, action);
        }

        public void SetInstallationSuccessPage(LaunchAction action)
        {
            ShowSpecialPage(_mainWindow.InstallationSuccessPage, action);
        }

        /// <summary>
        /// Shows the error page for an engine status; the engine's last error message is added as
        /// information.
        /// </summary>
        public void SetInstallationErrorPage(int errorCode, BootstrapperApplication bootstrapperApplication, string lastErrorMessage)
        {
            bootstrapperApplication.Engine.Log(LogLevel.Standard, "installation error " + errorCode + ": " + lastErrorMessage);
            FinishPageBase page = _mainWindow.InstallationErrorPage;
            page.SetErrorMessage(errorCode);
            if (!string.IsNullOrEmpty(lastErrorMessage))
            {
                page.SetInformation(lastErrorMessage);
            }
            ShowSpecialPage(page, null);
        }

        public void SetInstallationErrorPage(int errorCode, LaunchAction action)
        {
            FinishPageBase page = _mainWindow.InstallationErrorPage;
            page.SetErrorMessage(errorCode, action);
            ShowSpecialPage(page, null);
        }

        public void InsertPageAfterSelf(PageBase self, PageBase page)
        {
            IList<PageBase> pages = Pages;
            pages.Insert(pages.IndexOf(self) + 1, page);
        }

        /// <summary>
        /// Removes the page that follows the given one, if it is the page named.
        /// </summary>
        public void RemoveAfterSelf(PageBase self, PageBase page)
        {
            IList<PageBase> pages = Pages;
            int index = pages.IndexOf(self) + 1;
            if (index > 0 && index < pages.Count && ReferenceEquals(pages[index], page))
            {
                RemovePage(page);
            }
        }

        /// <summary>
        /// Removing the current page keeps the position, so Previous goes to the page before it.
        /// </summary>
        public void RemovePage(PageBase page)
        {
            IList<PageBase> pages = Pages;
            int index = pages.IndexOf(page);
            if (index < 0)
            {
                return;
            }
            pages.RemoveAt(index);
            if (index < _currentIndex)
            {
                _currentIndex--;
            }
        }

        public void EnableDirectCloseOnX()
        {
            _mainWindow.DirectlyCloseOnX = true;
        }

        private int FindShownPage(int from, int step)
        {
            IList<PageBase> pages = Pages;
            for (int i = from + step; i >= 0 && i < pages.Count; i += step)
            {
                if (pages[i].HasToBeShown(_settings))
                {
                    return i;
                }
            }
            return -1;
        }

        private void ShowPage(int index)
        {
            _currentIndex = index;
            _currentPage = Pages[index];
            _mainWindow.SetPage(_currentPage);
        }

        private void ShowSpecialPage(PageBase page, LaunchAction? action)
        {
            if (action.HasValue)
            {
                page.SetActionSpecificText(action.Value);
            }
            _currentPage = page;
            _mainWindow.SetPage(page);
        }
    }
}
