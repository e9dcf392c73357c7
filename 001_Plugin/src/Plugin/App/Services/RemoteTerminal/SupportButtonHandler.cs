/*
 * Adds a "Поддержка" entry to the host's plugins menu when constructed and releases it on Dispose.
 * Pressing the entry opens a dialog showing a QR code of the host terminal's Id.
 */
using System;
using Plugin.App.Interfaces;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.UI;

namespace Plugin.App.Services.RemoteTerminal
{
    /// <summary>
    /// Обработчик нажатия кнопки поддержки.
    /// </summary>
    [Precreation]
    public class SupportButtonHandler : IEventsHandler
    {
        private readonly IOperationService _operationService;
        private readonly IViewService _viewService;
        /// <summary>
        /// Registration handle returned by the menu call; it is kept only so Dispose can release
        /// it.
        /// </summary>
        private readonly IDisposable _supportButton;

        public SupportButtonHandler(IOperationService operationService, IViewService viewService)
        {
            _operationService = operationService;
            _viewService = viewService;
            _supportButton = _operationService.AddButtonToPluginsMenu("Поддержка", OnSupportButtonPressed);
        }

        public void Dispose()
        {
            _supportButton.Dispose();
        }

        #region Event handlers

        private void OnSupportButtonPressed((IViewManager, IReceiptPrinter) tuple)
        {
            // The terminal is looked up at press time. The QR text is its Guid in the default
            // hyphenated 36-character form.
            _viewService.ShowSupportQR(_operationService.GetHostTerminal().Id.ToString());
        }

        #endregion
    }
}
