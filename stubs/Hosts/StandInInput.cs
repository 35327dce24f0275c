// Stand-in hosts (not the product's servers): the Hosts program's standard input, lines that
// become gateway notifications.
using System;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIn.Hosts
{
    /// <summary>
    /// Each line "METHOD JSON" (e.g. on_token_renewal_notification {"id":"1","timeLeft":30}) is
    /// sent as a notification on every open tunnel; an unreadable line is reported and skipped.
    /// Reading ends with the input.
    /// </summary>
    internal static class StandInInput
    {
        public static void ReadInBackground(TextReader input, StandInGateway gateway)
        {
            new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    var space = line.IndexOf(' ');
                    try
                    {
                        var parameters = JToken.Parse(space > 0 ? line.Substring(space + 1) : string.Empty);
                        gateway.Notify(line.Substring(0, space), parameters);
                        Console.WriteLine($"sent {line.Substring(0, space)} {parameters.ToString(Formatting.None)}");
                    }
                    catch (JsonException e)
                    {
                        Console.WriteLine($"skipped '{line}', not METHOD JSON: {e.Message}");
                    }
                }
            }) { IsBackground = true, Name = "Hosts input" }.Start();
        }
    }
}
