// Stand-in for iikoFront's plug-in API (Resto.Front.Api), which no registry serves:
// only the members that this plug-in calls. The host program (iikoFront, or stubs/FrontHost) implements it.
using System;
using System.Globalization;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    /// <summary>Plug-in entry point: the host creates it and disposes it on stop.</summary>
    public interface IFrontPlugin : IDisposable
    {
    }

    /// <summary>Services the host hands to the plug-in.</summary>
    public static class PluginContext
    {
        public static ILog Log { get; set; }
        public static IOperationService Operations { get; set; }
        public static IPluginIntegrationService Integration { get; set; }
    }

    public interface ILog
    {
        void Error(string message, Exception exception);
        void Warn(string message);
        void Info(string message);
    }

    public interface IOperationService
    {
        ITerminal GetHostTerminal();
        ITerminalsGroup GetHostTerminalsGroup();
        IDeliverySettings GetHostDeliverySettings();
        IRestaurant GetHostRestaurant();
        ITerminalSettings GetHostTerminalSettings();
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IReceiptPrinter printer)> callback);
        IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor);
        IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor chequeTaskProcessor);
        void AddErrorMessage(string message);
        void AddWarningMessage(string message);
        void AddNotificationMessage(string message);
    }

    public interface IPluginIntegrationService
    {
        string GetApplicationVersion();
        string GetConfigsDirectoryPath();
        string GetDataStorageDirectoryPath();
    }

    public interface ITerminal
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface ITerminalsGroup
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface IDeliverySettings
    {
        TimeSpan DefaultDeliveryDuration { get; }
        TimeSpan DefaultSelfServiceDeliveryDuration { get; }
    }

    public interface IRestaurant
    {
        string Address { get; }
        string CompanyName { get; }
        Guid DepartmentId { get; }
        string LegalAddress { get; }
        string LegalName { get; }
        string Name { get; }
    }

    public interface ITerminalSettings
    {
        CultureInfo Culture { get; }
        bool IsMainTerminal { get; }
        CultureInfo UICulture { get; }
    }

    public interface IReceiptPrinter
    {
    }

    public interface IPaymentProcessor
    {
    }

    public interface IChequeTaskProcessor
    {
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
    }
}

namespace Resto.Front.Api.Attributes
{
    /// <summary>The licence module the host checks before it creates the plug-in.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
            ModuleId = moduleId;
        }

        public int ModuleId { get; }
    }
}
