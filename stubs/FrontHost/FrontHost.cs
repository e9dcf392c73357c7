// Stand-in for iikoFront, the host program that loads the plug-in (not to be had here): it only does the host's
// part of the plug-in API from a small data file — terminal, restaurant, settings, directories — and a plugins menu.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reactive.Disposables;
using Resto.Front.Api;
using Resto.Front.Api.UI;

namespace FrontHost
{
    public class HostData
    {
        public Terminal Terminal { get; set; }
        public TerminalsGroup TerminalsGroup { get; set; }
        public Restaurant Restaurant { get; set; }
        public TerminalSettings TerminalSettings { get; set; }
        public DeliverySettings DeliverySettings { get; set; }
        public string Version { get; set; }
        public string ConfigsDirectory { get; set; }
        public string DataStorageDirectory { get; set; }
    }

    public class Terminal : ITerminal
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class TerminalsGroup : ITerminalsGroup
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class Restaurant : IRestaurant
    {
        public string Address { get; set; }
        public string CompanyName { get; set; }
        public Guid DepartmentId { get; set; }
        public string LegalAddress { get; set; }
        public string LegalName { get; set; }
        public string Name { get; set; }
    }

    public class TerminalSettings : ITerminalSettings
    {
        public CultureInfo Culture { get; set; }
        public bool IsMainTerminal { get; set; }
        public CultureInfo UICulture { get; set; }
    }

    public class DeliverySettings : IDeliverySettings
    {
        public TimeSpan DefaultDeliveryDuration { get; set; }
        public TimeSpan DefaultSelfServiceDeliveryDuration { get; set; }
    }

    /// <summary>The host's services, handed to the plug-in through Resto.Front.Api's PluginContext.</summary>
    public class Host : IOperationService, IPluginIntegrationService, ILog
    {
        private readonly HostData _data;

        public Host(HostData data)
        {
            _data = data;
            PluginContext.Log = this;
            PluginContext.Operations = this;
            PluginContext.Integration = this;
        }

        public ConcurrentDictionary<string, Action<(IViewManager vm, IReceiptPrinter printer)>> Buttons { get; } =
            new ConcurrentDictionary<string, Action<(IViewManager vm, IReceiptPrinter printer)>>();

        public List<string> Messages { get; } = new List<string>();

        public ITerminal GetHostTerminal() => _data.Terminal;
        public ITerminalsGroup GetHostTerminalsGroup() => _data.TerminalsGroup;
        public IDeliverySettings GetHostDeliverySettings() => _data.DeliverySettings;
        public IRestaurant GetHostRestaurant() => _data.Restaurant;
        public ITerminalSettings GetHostTerminalSettings() => _data.TerminalSettings;
        public string GetApplicationVersion() => _data.Version;
        public string GetConfigsDirectoryPath() => Path.GetFullPath(_data.ConfigsDirectory);
        public string GetDataStorageDirectoryPath() => Path.GetFullPath(_data.DataStorageDirectory);

        public IDisposable AddButtonToPluginsMenu(string caption,
            Action<(IViewManager vm, IReceiptPrinter printer)> callback)
        {
            Buttons[caption] = callback;
            return Disposable.Create(() => Buttons.TryRemove(caption, out _));
        }

        /// <summary>
        /// This stub keeps no payment processor or cheque-task processor and returns a handle that
        /// does nothing, whereas iikoFront registers them with the host while the handle is live.
        /// </summary>
        public IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor) => Disposable.Empty;
        public IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor chequeTaskProcessor) => Disposable.Empty;

        /// <summary>
        /// Messages are only printed to the console and stored in Messages, whereas iikoFront shows
        /// them to the user on its own screen.
        /// </summary>
        public void AddErrorMessage(string message) => Show("Error", message);
        public void AddWarningMessage(string message) => Show("Warning", message);
        public void AddNotificationMessage(string message) => Show("Notification", message);

        public void Error(string message, Exception exception) => Console.WriteLine($"[iikoFront] ERROR {message}\n{exception}");
        public void Warn(string message) => Console.WriteLine($"[iikoFront] WARN {message}");
        public void Info(string message) => Console.WriteLine($"[iikoFront] INFO {message}");

        private void Show(string kind, string message)
        {
            lock (Messages)
            {
                Messages.Add($"{kind}: {message}");
            }

            Console.WriteLine($"[iikoFront] {kind} message: {message}");
        }
    }
}
