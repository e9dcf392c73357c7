using System;
using System.Windows;

namespace Plugin.Sdk.Wpf.Services
{
    /// <summary>
    /// Ресурсы окон плагина.
    /// </summary>
    public class ResourceService
    {
        /// <summary>
        /// Подключение темы плагина к ресурсам элемента.
        /// </summary>
        public void SetTheme(ResourceDictionary resources)
        {
            resources.MergedDictionaries.Add(new ResourceDictionary
            {
                Source = new Uri("/Plugin.Sdk.Wpf;component/Themes/Theme.xaml", UriKind.Relative)
            });
        }
    }
}
