using System;
using System.IO;
using Newtonsoft.Json;
using Plugin;

namespace FrontHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var host = new Host(JsonConvert.DeserializeObject<HostData>(File.ReadAllText(args[0])));
            var plugin = new EntryPoint();
            string line;

            do
            {
                Console.WriteLine($"Plugins menu: [{string.Join("], [", host.Buttons.Keys)}]. Type a caption to press it, or exit.");
                line = Console.ReadLine()?.Trim();

                if (line != null && host.Buttons.TryGetValue(line, out var callback))
                {
                    try
                    {
                        // Callbacks get null for both the view manager and the printer, unlike
                        // iikoFront, which passes its own.
                        callback((null, null));
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                    }
                }
            } while (line != null && line != "exit");

            plugin.Dispose();
        }
    }
}
