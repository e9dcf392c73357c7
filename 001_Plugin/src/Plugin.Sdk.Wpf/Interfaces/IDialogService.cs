using System.Windows.Forms;
using Autofac.Core;
using Plugin.Sdk.Wpf.Enums;

namespace Plugin.Sdk.Wpf.Interfaces
{
    /// <summary>
    /// Сервис диалоговых окон.
    /// </summary>
    public interface IDialogService
    {
        /// <summary>
        /// Показ окна для ViewModel на экране.
        /// </summary>
        void ShowDialog<TViewModel>(ProcessAttachingType attachingType, Screen screen, params Parameter[] parameters)
            where TViewModel : class;
    }
}
