/*
 * Links one terminal component to its server over HTTP and to a RabbitMQ queue. The constructor
 * starts a background loop that sends device attributes to the connect endpoint and replays the
 * returned in-process tasks and matching config into a shared subject. It then consumes the queue
 * named from the terminal id and component key into that same subject. OnConfigUpdated and
 * OnTaskCreated attach filtered pipelines to the subject, so handlers must be registered before
 * the connect response arrives to see replayed items. TaskCompleteAsync and UpdateConfigAsync send
 * results and config back with HTTP PUT calls.
 */
using Newtonsoft.Json;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Terminal.Sdk.Interfaces;
using Terminal.Sdk.Models;

namespace Terminal.Sdk.Services
{
    public sealed class TerminalService : ITerminalService, IDisposable
    {
        /// <summary>
        /// Hot stream of raw JSON texts, fed by the queue consumer and by connect-time replay; it
        /// keeps no history, so a subscriber added later misses earlier texts.
        /// </summary>
        private readonly Subject<string> _received;

        private readonly ILogger _logger;

        private readonly TerminalSdkSettings _settings;

        private readonly IDeviceService _deviceService;

        /// <summary>
        /// Set by the background loop once the broker is reached; OnReceived acks through _channel,
        /// and Dispose closes _connection.
        /// </summary>
        private IConnection _connection;
        private IModel _channel;
        private EventingBasicConsumer _consumer;
        /// <summary>
        /// Attributes computed on the first connect attempt and reused by every retry.
        /// </summary>
        private UpdateAttributeBody[] _attributes;

        private static readonly TimeSpan ReconnectDelay = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Cancelled by Dispose to stop the retry loop at its next check or during its delay.
        /// </summary>
        private readonly CancellationTokenSource _disposed = new CancellationTokenSource();

        public TerminalService(
            ILogger logger
            , IDeviceService deviceService
            , TerminalSdkSettings settings) 
        {
            _logger = logger;
            _settings = settings;
            _deviceService = deviceService;

            _received = new Subject<string>();
            // Connecting runs on a thread-pool task, so construction never waits on the network
            // and connect errors show up only in the log.
            Task.Run(async () =>
            {
                // Пока сервер или брокер недоступны, подключение повторяется до Dispose.
                while (!_disposed.IsCancellationRequested)
                {
                    try
                    {
                        var terminalId = _settings.TerminalId;
                        var componentName = _settings.ComponentKey;
                        // For example, terminal id T with component key printer gives the queue
                        // name T-printer.
                        var queueName = $"{terminalId}-{componentName}";

                        // Replays pending tasks and config into _received before the queue is
                        // consumed, so those reach subscribers ahead of any queued message.
                        var connectDto = await ConnectAsync(terminalId, componentName);

                        var rabbitMqConfig = connectDto.RabbitMqConfig;
                        var factory = new ConnectionFactory
                        {
                            HostName = rabbitMqConfig.Host,
                            VirtualHost = rabbitMqConfig.Vhost,
                            Port = rabbitMqConfig.Port,
                            UserName = rabbitMqConfig.User,
                            Password = rabbitMqConfig.Password
                        };

                        _connection = factory.CreateConnection();
                        _channel = _connection.CreateModel();
                        // Durable keeps the queue across a broker restart, and autoDelete removes
                        // it once its last consumer is gone. A queue already declared with other
                        // flags makes the broker reject this call, which lands in the retry path.
                        _channel.QueueDeclare(
                            queue: queueName
                            , durable: true
                            , exclusive: false
                            , autoDelete: true
                            , arguments: null);

                        // Handlers are attached before BasicConsume so no delivery arrives without
                        // them.
                        _consumer = new EventingBasicConsumer(_channel);
                        _consumer.Received += OnReceived;
                        _consumer.Shutdown += OnShutdown;
                        // Manual acks: OnReceived acks each delivery itself after pushing it
                        // through the subject.
                        _channel.BasicConsume(queue: queueName, autoAck: false, consumer: _consumer);
                        // After a successful subscribe the loop ends; a later broker shutdown is
                        // only logged by OnShutdown and does not reconnect.
                        return;
                    }
                    catch (Exception e) 
                    {
                        _logger.Error(e, "[TerminalService] {ErrorMessage}", e.Message);
                        // Closes a connection opened before a later step failed, so the next
                        // attempt opens a fresh one.
                        _connection?.Dispose();
                        // When Dispose cancels this wait, the delay throws and the task ends.
                        await Task.Delay(ReconnectDelay, _disposed.Token);
                    }
                }
            });
        }

        private void OnShutdown(object sender, ShutdownEventArgs e)
        {
            _logger.Information("[TerminalService] OnShutdown");
        }

        public void Dispose()
        {
            _disposed.Cancel();
            // Closing the connection also closes its channel, which ends consumption.
            _connection?.Dispose();
        }

        public void OnConfigUpdated<TConfig>(Action<TConfig> handler)
            where TConfig : class
        {
            // Each text is parsed once as a bare TerminalMessage to filter on method, then again
            // with the typed envelope; the handler gets the Data of the UpdateConfig<TConfig>
            // carried in data. A text that fails to parse sends an error down the pipeline, where
            // Do logs it and Retry resubscribes to the hot subject, so only that message is lost.
            // Each call adds its own subscription, and the subscription is never disposed.
            _received
                .AsObservable()
                .Where(text => JsonConvert.DeserializeObject<TerminalMessage>(text).Method == "update_config")
                .Select(text => JsonConvert.DeserializeObject<TerminalMessage<UpdateConfig<TConfig>>>(text).Data.Data)
                .Do(_ => { }, e => _logger.Error(e, "[TerminalService] {ErrorMessage}", e.Message))
                .Retry()
                .Subscribe(item =>
                {
                    _logger.Information("[TerminalService] Config received: {@Config}", item);
                    handler(item);
                });
        } 

        public void OnTaskCreated<TPayload>(string methodName, Action<TerminalTask<TPayload>> handler) 
            where TPayload : class
        {
            // Keeps create_task messages whose task method equals methodName, case-sensitively;
            // parse errors are logged and Retry resubscribes as in OnConfigUpdated. Each call adds
            // an independent subscription, so two registrations for one method both run.
            _received
                .AsObservable()
                .Where(text => JsonConvert.DeserializeObject<TerminalMessage>(text).Method == "create_task")
                .Where(text => JsonConvert.DeserializeObject<TerminalMessage<TerminalTask>>(text).Data.Method == methodName)
                .Do(_ => { }, e => _logger.Error(e, "[TerminalService] {ErrorMessage}", e.Message))
                .Retry()
                .Subscribe(async text =>
                {
                    // The id is read with the untyped task first, so it is known even when the
                    // TPayload payload fails to deserialize and the catch can still report the
                    // failure.
                    var taskId = JsonConvert.DeserializeObject<TerminalMessage<TerminalTask>>(text).Data.Id;
                    try
                    {
                        var task = JsonConvert.DeserializeObject<TerminalMessage<TerminalTask<TPayload>>>(text).Data;
                        // Example: CreatedAt T with the default 3600 seconds expires at T plus one
                        // hour. Processed one second after that, the task is reported Failed and
                        // the handler never runs. A message without created_at gets the default
                        // CreatedAt and so is always expired.
                        var expirationDate = task.CreatedAt.AddSeconds(task.RelativeExpiration);
                        var dateNow = DateTimeOffset.UtcNow;
                        // DateTimeOffset compares instants, so differing offsets in CreatedAt and
                        // now do not affect the result.
                        if (expirationDate < dateNow)
                        {
                            await TaskCompleteAsync(
                                taskId
                                , TerminalTaskStatus.Failed
                                , new { error = $"Task received by handler expired. Expiration time: {expirationDate}, processing time: {dateNow}." });
                            return;
                        }

                        _logger.Information("[TerminalService] Task received. Expiration time: {expirationDate}, processing time: {dateNow}. Data: {@Task}", expirationDate, dateNow, task);

                        // Called synchronously, so it finishes before OnReceived acks the
                        // delivery. This method reports only expiry and exceptions; it never
                        // reports success.
                        handler(task);
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, "[TerminalService] {ErrorMessage}", e.Message);
                        // The exception object itself is serialized as the failure result.
                        await TaskCompleteAsync(taskId, TerminalTaskStatus.Failed, e);
                    }
                });
        }

        /// <summary>
        /// Sends a task's final status as multipart form data to a PUT on the task URL. Status is
        /// the enum member name, result is the JSON of result, and filePath, when given, adds the
        /// file as result_file under its own name. Every failure is logged and swallowed, including
        /// a non-success status code or an unreadable file, so callers cannot tell whether the
        /// report arrived.
        /// </summary>
        public async Task TaskCompleteAsync<TResult>(
            Guid taskId
            , TerminalTaskStatus terminalTaskStatus
            , TResult result
            , string filePath = null)
            where TResult : class
        {
            try
            {
                var apiUrl = $"{_settings.Server}/api/v1/tasks/{taskId}";
                using var client = new HttpClient();
                using var request = new HttpRequestMessage(HttpMethod.Put, apiUrl);
                var content = new MultipartFormDataContent
                {
                    { new StringContent(terminalTaskStatus.ToString()), "status" },
                    { new StringContent(JsonConvert.SerializeObject(result)), "result" }
                };
                if (filePath != null)
                {
                    // The stream's using scope is this block, so the request is sent here while
                    // the file is still open.
                    using var stream = System.IO.File.OpenRead(filePath);
                    var fileName = new System.IO.FileInfo(filePath).Name;
                    content.Add(new StreamContent(stream), "result_file", fileName);
                    request.Content = content;
                    using var response = await client.SendAsync(request);
                    response.EnsureSuccessStatusCode();
                    await response.Content.ReadAsStringAsync();
                }
                else
                {
                    request.Content = content;
                    using var response = await client.SendAsync(request);
                    response.EnsureSuccessStatusCode();
                    await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "[TerminalService] {ErrorMessage}", e.Message);
            }
        }

        /// <summary>
        /// Pushes this component's config to the server as a one-element JSON array keyed by
        /// ComponentKey. Unlike TaskCompleteAsync, a failed request or a non-success status throws
        /// to the caller.
        /// </summary>
        public async Task UpdateConfigAsync<TConfig>(TConfig config)
            where TConfig : class
        {
            var updateConfigBody = new List<UpdateConfig<TConfig>>
            {
                new UpdateConfig<TConfig>
                {
                    Key = _settings.ComponentKey
                    , Data = config
                }
            };

            var apiUrl = $"{_settings.Server}/api/v1/terminals/{_settings.TerminalId}/configs";
            using var client = new HttpClient();
            using var request = new HttpRequestMessage(HttpMethod.Put, apiUrl);

            using var content = new StringContent(JsonConvert.SerializeObject(updateConfigBody), Encoding.UTF8, "application/json");
            request.Content = content;

            using var response = await client.SendAsync(request);
            response.EnsureSuccessStatusCode();
            await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Adds device facts to the settings' own Attributes dictionary in seven groups, each in
        /// its own try, so a failing device query or a null result skips only that group.
        /// Dictionary.Add throws on an existing key, so a caller-supplied key equal to one used
        /// here stops that group at that key and keeps the caller's value. If the dictionary is
        /// null, every group fails and the final query throws.
        /// </summary>
        private UpdateAttributeBody[] GetUpdateAttributes()
        {
            try
            {
                _settings.Attributes.Add("Device.MacAddress", _deviceService.TryGetMacAddress());
                _settings.Attributes.Add("Device.DeviceGuid", _deviceService.TryGetDeviceGuid().ToString());
            }
            catch (Exception e)
            {
                _logger.Error(e, "[TerminalService] {ErrorMessage}", e.Message);
            }

            try
            {
                var deviceProcessor = _deviceService.GetDeviceProcessor();
                _settings.Attributes.Add("Win32.Processor.Caption", deviceProcessor.Caption);
                _settings.Attributes.Add("Win32.Processor.DeviceID", deviceProcessor.DeviceID);
                _settings.Attributes.Add("Win32.Processor.Manufacturer", deviceProcessor.Manufacturer);
                _settings.Attributes.Add("Win32.Processor.MaxClockSpeed", deviceProcessor.MaxClockSpeed);
                _settings.Attributes.Add("Win32.Processor.Name", deviceProcessor.Name);
                _settings.Attributes.Add("Win32.Processor.SocketDesignation", deviceProcessor.SocketDesignation);
            }
            catch (Exception e)
            {
                _logger.Error(e, "[TerminalService] {ErrorMessage}", e.Message);
            }

            try
            {
                var deviceSystemEnclosure = _deviceService.GetDeviceSystemEnclosure();
                _settings.Attributes.Add("Win32.SystemEnclosure.Manufacturer", deviceSystemEnclosure.Manufacturer);
                _settings.Attributes.Add("Win32.SystemEnclosure.Model", deviceSystemEnclosure.Model);
                _settings.Attributes.Add("Win32.SystemEnclosure.LockPresent", deviceSystemEnclosure.LockPresent);
                _settings.Attributes.Add("Win32.SystemEnclosure.SerialNumber", deviceSystemEnclosure.SerialNumber);
                _settings.Attributes.Add("Win32.SystemEnclosure.SMBIOSAssetTag", deviceSystemEnclosure.SMBIOSAssetTag);
                _settings.Attributes.Add("Win32.SystemEnclosure.SecurityStatus", deviceSystemEnclosure.SecurityStatus);
            }
            catch (Exception e)
            {
                _logger.Error(e, "[TerminalService] {ErrorMessage}", e.Message);
            }

            try
            {
                var deviceComputerSystem = _deviceService.GetDeviceComputerSystem();
                _settings.Attributes.Add("Win32.ComputerSystem.Domain", deviceComputerSystem.Domain);
                _settings.Attributes.Add("Win32.ComputerSystem.Manufacturer", deviceComputerSystem.Manufacturer);
                _settings.Attributes.Add("Win32.ComputerSystem.Model", deviceComputerSystem.Model);
                _settings.Attributes.Add("Win32.ComputerSystem.Name", deviceComputerSystem.Name);
                _settings.Attributes.Add("Win32.ComputerSystem.PrimaryOwnerName", deviceComputerSystem.PrimaryOwnerName);
                _settings.Attributes.Add("Win32.ComputerSystem.TotalPhysicalMemory", deviceComputerSystem.TotalPhysicalMemory);
            }
            catch (Exception e)
            {
                _logger.Error(e, "[TerminalService] {ErrorMessage}", e.Message);
            }

            try
            {
                var deviceOperatingSystem = _deviceService.GetDeviceOperatingSystem();
                _settings.Attributes.Add("Win32.OperatingSystem.OperatingSystem", deviceOperatingSystem.OperatingSystem);
                _settings.Attributes.Add("Win32.OperatingSystem.Organization", deviceOperatingSystem.Organization);
                _settings.Attributes.Add("Win32.OperatingSystem.BuildNumber", deviceOperatingSystem.BuildNumber);
                _settings.Attributes.Add("Win32.OperatingSystem.RegisteredUser", deviceOperatingSystem.RegisteredUser);
                _settings.Attributes.Add("Win32.OperatingSystem.SerialNumber", deviceOperatingSystem.SerialNumber);
                _settings.Attributes.Add("Win32.OperatingSystem.Version", deviceOperatingSystem.Version);
            }
            catch (Exception e)
            {
                _logger.Error(e, "[TerminalService] {ErrorMessage}", e.Message);
            }

            try
            {
                var deviceDiskDrive = _deviceService.GetDeviceDiskDrive();
                _settings.Attributes.Add("Win32.DiskDrive.Partitions", deviceDiskDrive.Partitions);
                _settings.Attributes.Add("Win32.DiskDrive.DeviceID", deviceDiskDrive.DeviceID);
                _settings.Attributes.Add("Win32.DiskDrive.Model", deviceDiskDrive.Model);
                _settings.Attributes.Add("Win32.DiskDrive.Size", deviceDiskDrive.Size);
                _settings.Attributes.Add("Win32.DiskDrive.Caption", deviceDiskDrive.Caption);
                _settings.Attributes.Add("Win32.DiskDrive.SerialNumber", deviceDiskDrive.SerialNumber);
            }
            catch (Exception e)
            {
                _logger.Error(e, "[TerminalService] {ErrorMessage}", e.Message);
            }

            try
            {
                var deviceBIOS = _deviceService.GetDeviceBIOS();
                _settings.Attributes.Add("Win32.BIOS.SMBIOSBIOSVersion", deviceBIOS.SMBIOSBIOSVersion);
                _settings.Attributes.Add("Win32.BIOS.Manufacturer", deviceBIOS.Manufacturer);
                _settings.Attributes.Add("Win32.BIOS.Name", deviceBIOS.Name);
                _settings.Attributes.Add("Win32.BIOS.SerialNumber", deviceBIOS.SerialNumber);
                _settings.Attributes.Add("Win32.BIOS.Version", deviceBIOS.Version);
            }
            catch (Exception e)
            {
                _logger.Error(e, "[TerminalService] {ErrorMessage}", e.Message);
            }

            // Entries with null values are left out of the connect body.
            return _settings.Attributes
                .Where(item => item.Value != null)
                .Select(item => new UpdateAttributeBody
                {
                    Key = item.Key,
                    Value = item.Value
                })
                .ToArray();
        }

        private async Task<ConnectDTO> ConnectAsync(Guid terminalId, string componentName)
        {
            try
            {
                var connectBody = new ConnectBody
                {
                    Attributes = _attributes ??= GetUpdateAttributes()
                };

                var apiUrl = $"{_settings.Server}/api/v1/terminals/{terminalId}/components/{componentName}/connect";
                using var client = new HttpClient();
                using var request = new HttpRequestMessage(HttpMethod.Put, apiUrl);
                
                using var content = new StringContent(JsonConvert.SerializeObject(connectBody), Encoding.UTF8, "application/json");
                request.Content = content;

                using var response = await client.SendAsync(request);
                response.EnsureSuccessStatusCode();
                var result = await response.Content.ReadAsStringAsync();
                var connectDTO = JsonConvert.DeserializeObject<ConnectDTO>(result);

                // Each task still InProcess is re-sent as a create_task message, in the server's
                // order and with its payload as received, so each OnTaskCreated handler
                // deserializes it into its own TPayload.
                connectDTO?.Tasks?
                    .Where(item => item?.Status == TerminalTaskStatus.InProcess)
                    .ToList()
                    .ForEach(item =>
                    {
                        var createTask = JsonConvert.SerializeObject(new
                        {
                            method = "create_task",
                            data = item
                        });
                        _received.OnNext(createTask);
                    });

                // Config is replayed only when its key equals componentName exactly; a null
                // response, config or key skips it.
                if (connectDTO?.Config?.Key == componentName)
                {
                    var updateConfig = JsonConvert.SerializeObject(new
                    {
                        method = "update_config",
                        data = connectDTO.Config
                    });
                    _received.OnNext(updateConfig);
                }
                // A response body of null yields null here, so the caller fails on RabbitMqConfig
                // and retries.
                return connectDTO;
            }
            catch (Exception e)
            {
                _logger.Error(e, "[TerminalService] {ErrorMessage}", e.Message);
                // Rethrown after logging so the constructor loop waits and retries.
                throw;
            }
        }

        /// <summary>
        /// Decodes each delivery as UTF-8 and pushes it into _received. Subscribers run inside
        /// OnNext, so registered handlers see the message before it is acked.
        /// </summary>
        private void OnReceived(object ch, BasicDeliverEventArgs ea)
        {
            try
            {
                try
                {
                    var body = ea.Body.ToArray();
                    var content = Encoding.UTF8.GetString(body);

                    _logger.Information("EventingBasicConsumer Received Content: {content}", content);
                    _received.OnNext(content);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "[TerminalService] {ErrorMessage}", ex.Message);
                }
                finally
                {
                    // The ack sits in finally so a message that fails decoding or handling is
                    // still acked and not redelivered; the outer catch logs a failed ack, such as
                    // one on a closed channel.
                    _channel.BasicAck(ea.DeliveryTag, multiple: false);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "[TerminalService] {ErrorMessage}", e.Message);
            }
        }
    }
}
