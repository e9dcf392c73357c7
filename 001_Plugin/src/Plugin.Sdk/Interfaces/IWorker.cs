using System;

namespace Plugin.Sdk.Interfaces
{
    /// <summary>
    /// Воркер плагина: создаётся вместе с контейнером и освобождается при остановке.
    /// </summary>
    public interface IWorker : IDisposable
    {
    }
}
