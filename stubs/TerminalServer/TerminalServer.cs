// Stand-in for the terminals' management server (the maker's, not to be had here): the HTTP routes that
// TerminalService calls, bound to this machine, and the operator's tasks and configs, published to the terminal's
// RabbitMQ queue on the local broker (guest on localhost).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RabbitMQ.Client;
using RabbitMQ.Client.Exceptions;
using Terminal.Sdk.Models;

namespace TerminalServer
{
    /// <summary>A task for one terminal's component, with what the terminal answered.</summary>
    public class ServerTask
    {
        public Guid TerminalId { get; set; }
        public string Component { get; set; }
        public TerminalTask<object> Task { get; set; }
        public string Result { get; set; }
        public string ResultFile { get; set; }
    }

    public sealed class Server : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _filesDirectory;
        private readonly IConnection _connection;
        private readonly IModel _channel;

        public Server(string url, string filesDirectory)
        {
            _filesDirectory = filesDirectory;
            _connection = new ConnectionFactory { HostName = "localhost" }.CreateConnection();
            _channel = _connection.CreateModel();
            _listener.Prefixes.Add(url.TrimEnd('/') + "/");
            _listener.Start();
            Task.Run(Listen);
        }

        public ConcurrentDictionary<Guid, ServerTask> Tasks { get; } = new ConcurrentDictionary<Guid, ServerTask>();

        /// <summary>Configs by terminal id and key.</summary>
        public ConcurrentDictionary<(Guid, string), JToken> Configs { get; } = new ConcurrentDictionary<(Guid, string), JToken>();

        /// <summary>The attributes of each terminal's last connect.</summary>
        public ConcurrentDictionary<Guid, Dictionary<string, string>> Attributes { get; } =
            new ConcurrentDictionary<Guid, Dictionary<string, string>>();

        public Guid CreateTask(Guid terminalId, string component, string method, JToken payload, int relativeExpiration)
        {
            var task = new TerminalTask<object>
            {
                Id = Guid.NewGuid(),
                Method = method,
                Status = TerminalTaskStatus.InProcess,
                CreatedAt = DateTimeOffset.UtcNow,
                RelativeExpiration = relativeExpiration,
                Payload = payload
            };

            Tasks[task.Id] = new ServerTask { TerminalId = terminalId, Component = component, Task = task };
            Publish(terminalId, component, new TerminalMessage<TerminalTask<object>> { Method = "create_task", Data = task });

            return task.Id;
        }

        public void PushConfig(Guid terminalId, string component, JToken data)
        {
            Configs[(terminalId, component)] = data;
            Publish(terminalId, component, new TerminalMessage<UpdateConfig<JToken>>
            {
                Method = "update_config",
                Data = new UpdateConfig<JToken> { Key = component, Data = data }
            });
        }

        /// <summary>Whether the terminal's component listens to its queue.</summary>
        public bool IsListening(Guid terminalId, string component)
        {
            using (var channel = _connection.CreateModel())
            {
                try
                {
                    return channel.ConsumerCount($"{terminalId}-{component}") > 0;
                }
                catch (OperationInterruptedException)
                {
                    return false;
                }
            }
        }

        private void Publish(Guid terminalId, string component, TerminalMessage message)
        {
            var text = JsonConvert.SerializeObject(message);
            Console.WriteLine($"Publish to {terminalId}-{component}: {text}");

            lock (_channel)
            {
                _channel.BasicPublish("", $"{terminalId}-{component}", null, Encoding.UTF8.GetBytes(text));
            }
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                _ = Task.Run(() => Handle(context));
            }
        }

        private async Task Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.Split('/');
            object answer = new { };

            try
            {
                if (path.Length == 8 && path[3] == "terminals" && path[7] == "connect")
                {
                    answer = Connect(Guid.Parse(path[4]), path[6], Read<ConnectBody>(request));
                }
                else if (path.Length == 6 && path[3] == "terminals" && path[5] == "configs")
                {
                    foreach (var config in Read<List<UpdateConfig<JToken>>>(request))
                    {
                        Console.WriteLine($"Config from {path[4]}: {config.Key} = {config.Data.ToString(Formatting.None)}");
                        Configs[(Guid.Parse(path[4]), config.Key)] = config.Data;
                    }
                }
                else if (path.Length == 5 && path[3] == "tasks")
                {
                    await CompleteTask(Tasks[Guid.Parse(path[4])], request);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"{request.HttpMethod} {request.Url}: {e}");
                context.Response.StatusCode = 400;
            }

            using (var writer = new StreamWriter(context.Response.OutputStream))
            {
                context.Response.ContentType = "application/json";
                writer.Write(JsonConvert.SerializeObject(answer));
            }
        }

        private ConnectDTO Connect(Guid terminalId, string component, ConnectBody body)
        {
            Console.WriteLine($"Connect {terminalId}/{component}:");
            foreach (var attribute in body.Attributes)
            {
                Console.WriteLine($"  {attribute.Key} = {attribute.Value}");
            }

            Attributes[terminalId] = body.Attributes.ToDictionary(item => item.Key, item => item.Value);

            return new ConnectDTO
            {
                Id = Guid.NewGuid(),
                RabbitMqConfig = new RabbitMqConfig { Host = "localhost", Port = 5672, User = "guest", Password = "guest", Vhost = "/" },
                Config = Configs.TryGetValue((terminalId, component), out var data)
                    ? new ComponentConfig { TerminalId = terminalId, Key = component, Data = data }
                    : null,
                Tasks = Tasks.Values
                    .Where(item => item.TerminalId == terminalId && item.Component == component &&
                                   item.Task.Status == TerminalTaskStatus.InProcess)
                    .Select(item => item.Task)
                    .ToArray()
            };
        }

        private async Task CompleteTask(ServerTask task, HttpListenerRequest request)
        {
            var content = new StreamContent(request.InputStream);
            content.Headers.ContentType = MediaTypeHeaderValue.Parse(request.ContentType);

            foreach (var part in (await content.ReadAsMultipartAsync()).Contents)
            {
                var name = part.Headers.ContentDisposition.Name.Trim('"');

                if (name == "result_file")
                {
                    task.ResultFile = Path.Combine(_filesDirectory, task.Task.Id.ToString(),
                        Path.GetFileName(part.Headers.ContentDisposition.FileName.Trim('"')));
                    Directory.CreateDirectory(Path.GetDirectoryName(task.ResultFile));
                    File.WriteAllBytes(task.ResultFile, await part.ReadAsByteArrayAsync());
                }
                else if (name == "result")
                {
                    task.Result = await part.ReadAsStringAsync();
                }
                else if (name == "status")
                {
                    task.Task.Status = (TerminalTaskStatus) Enum.Parse(typeof(TerminalTaskStatus), await part.ReadAsStringAsync());
                }
            }

            Console.WriteLine($"Task {task.Task.Id} ({task.Task.Method}) {task.Task.Status}: {task.Result} {task.ResultFile}");
        }

        private static T Read<T>(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
            }
        }

        public void Dispose()
        {
            _listener.Close();
            _connection.Dispose();
        }
    }
}
