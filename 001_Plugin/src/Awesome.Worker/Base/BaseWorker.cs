using System;
using System.Threading;
using Serilog;

namespace Awesome.Worker.Base
{
    /// <summary>
    /// Базовый воркер: выполняет <see cref="Elapsed"/> сразу при запуске и далее с заданным интервалом.
    /// С autoStart первый запуск — через интервал: из конструктора базы поля наследника ещё не заданы.
    /// </summary>
    public abstract class BaseWorker : IDisposable
    {
        private readonly string _name;
        private readonly TimeSpan _interval;
        private Timer _timer;

        protected BaseWorker(string name, TimeSpan interval, bool autoStart, ILogger logger)
        {
            _name = name;
            _interval = interval;
            Logger = logger;

            if (autoStart)
            {
                Logger.Information("[{Worker}] Started with interval {Interval}", _name, _interval);
                // Ticks run on thread-pool threads and don't wait for each other, so with a short
                // interval Elapsed may run twice at once.
                _timer = new Timer(_ => OnTimer(), null, _interval, _interval);
            }
        }

        #region Properties

        protected ILogger Logger { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Запуск воркера.
        /// </summary>
        public void Start()
        {
            Logger.Information("[{Worker}] Started with interval {Interval}", _name, _interval);
            // This first call runs on the caller's thread, outside OnTimer's guard, so its
            // exception goes to the caller of Start and the timer is not created.
            Elapsed();
            _timer = new Timer(_ => OnTimer(), null, _interval, _interval);
        }

        /// <summary>
        /// Тик таймера: исключение <see cref="Elapsed"/> логируется, а не завершает процесс.
        /// </summary>
        private void OnTimer()
        {
            try
            {
                Elapsed();
            }
            catch (Exception e)
            {
                Logger.Error(e, "[{Worker}] {ErrorMessage}", _name, e.Message);
            }
        }

        /// <summary>
        /// Работа воркера.
        /// </summary>
        public abstract void Elapsed();

        /// <inheritdoc />
        public void Dispose()
        {
            // Null when the worker was neither auto-started nor started. A tick already running is
            // not waited for.
            _timer?.Dispose();
        }

        #endregion
    }
}
