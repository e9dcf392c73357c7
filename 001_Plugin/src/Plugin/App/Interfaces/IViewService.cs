namespace Plugin.App.Interfaces
{
    /// <summary>
    /// Сервис окон плагина.
    /// </summary>
    public interface IViewService
    {
        /// <summary>
        /// Показ QR кода поддержки.
        /// </summary>
        void ShowSupportQR(string qrCodeString);
    }
}
