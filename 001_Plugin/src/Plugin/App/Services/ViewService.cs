/*
 * Opens the support QR dialog for the current session on the primary screen.
 */
using Autofac;
using Plugin.App.Interfaces;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Enums;
using Plugin.Sdk.Wpf.Helpers;
using Plugin.Sdk.Wpf.Interfaces;

namespace Plugin.App.Services
{
    public class ViewService : IViewService
    {
        private readonly IDialogService _dialogService;

        public ViewService(IDialogService dialogService)
        {
            _dialogService = dialogService;
        }

        public void ShowSupportQR(string qrCodeString)
        {
            // NamedParameter matches by name, so nameof(qrCodeString) must stay equal to
            // SupportQRViewModel's constructor parameter qrCodeString. If they differ, that
            // argument cannot be supplied.
            _dialogService.ShowDialog<SupportQRViewModel>(ProcessAttachingType.OnCurrentSession,
                ScreenHelper.GetPrimaryScreen(),
                new NamedParameter(nameof(qrCodeString), qrCodeString));
        }
    }
}
