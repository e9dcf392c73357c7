using System.Windows.Forms;

namespace Plugin.Sdk.Wpf.Helpers
{
    /// <summary>
    /// Экраны терминала.
    /// </summary>
    public static class ScreenHelper
    {
        /// <summary>
        /// Основной экран.
        /// </summary>
        public static Screen GetPrimaryScreen()
        {
            return Screen.PrimaryScreen;
        }
    }
}
