using System;

namespace Plugin.Sdk.Interfaces
{
    /// <summary>
    /// Обработчик событий плагина: создаётся вместе с контейнером и освобождается при остановке.
    /// </summary>
    public interface IEventsHandler : IDisposable
    {
    }
}
