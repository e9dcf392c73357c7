using System;
using Newtonsoft.Json.Linq;

namespace TerminalServer
{
    public static class Program
    {
        private const string Usage = @"Commands:
  task <terminalId> <component> <method> <relative expiration, s> <payload JSON>
  config <terminalId> <component> <config JSON>
  exit";

        public static void Main(string[] args)
        {
            var url = args.Length > 0 ? args[0] : "http://127.0.0.1:5341";

            using (var server = new Server(url, args.Length > 1 ? args[1] : "server-files"))
            {
                Console.WriteLine($"Terminal server stand-in on {url}.\n{Usage}");
                string line;

                while ((line = Console.ReadLine()?.Trim()) != null && line != "exit")
                {
                    var words = line.Split(new[] { ' ' }, line.StartsWith("task") ? 6 : 4, StringSplitOptions.RemoveEmptyEntries);

                    try
                    {
                        if (words[0] == "task")
                        {
                            server.CreateTask(Guid.Parse(words[1]), words[2], words[3], JToken.Parse(words[5]), int.Parse(words[4]));
                        }
                        else if (words[0] == "config")
                        {
                            server.PushConfig(Guid.Parse(words[1]), words[2], JToken.Parse(words[3]));
                        }
                        else
                        {
                            Console.WriteLine(Usage);
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine($"{e.Message}\n{Usage}");
                    }
                }
            }
        }
    }
}
