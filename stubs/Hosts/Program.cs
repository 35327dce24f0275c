// Stand-in hosts (not the product's servers): the program that runs the stand-in controller and
// gateway until Ctrl-C or SIGTERM.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace StandIn.Hosts
{
    /// <summary>
    /// dotnet run --project stubs/Hosts -- [--controller-port N] [--gateway-port N]
    /// [--username U] [--password P] [--replies FILE] [--next-ca SUBJECT] [--on-boarding otp|push|fido2]
    /// [--token-lifetime SECONDS]; ports default to 0 (the system picks), the user to
    /// user/password. Prints the addresses once both listen, then sends each input line
    /// "METHOD JSON" as a gateway notification.
    /// --user-certificate FILE writes a PKCS#12 certificate for the user (password P) to FILE.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var controllerPort = 0;
            var gatewayPort = 0;
            var username = "user";
            var password = "password";
            var options = new StandInOptions();
            var seconds = 0;
            string userCertificate = null;
            for (var i = 0; i < args.Length; i += 2)
            {
                var value = i + 1 < args.Length ? args[i + 1] : null;
                var known = value != null && (args[i] == "--username" || args[i] == "--password" || args[i] == "--user-certificate" ||
                                              (args[i] == "--controller-port" && int.TryParse(value, out controllerPort)) ||
                                              (args[i] == "--gateway-port" && int.TryParse(value, out gatewayPort)) ||
                                              args[i] == "--replies" || args[i] == "--next-ca" ||
                                              (args[i] == "--on-boarding" && (value == "otp" || value == "push" || value == "fido2")) ||
                                              (args[i] == "--token-lifetime" && int.TryParse(value, out seconds) && seconds > 0));
                if (!known)
                {
                    Console.Error.WriteLine("usage: Hosts [--controller-port N] [--gateway-port N] [--username U] [--password P] " +
                                            "[--replies FILE] [--next-ca SUBJECT] [--on-boarding otp|push|fido2] [--token-lifetime SECONDS] [--user-certificate FILE]");
                    return 2;
                }

                username = args[i] == "--username" ? value : username;
                password = args[i] == "--password" ? value : password;
                userCertificate = args[i] == "--user-certificate" ? value : userCertificate;
                options.NextCa = args[i] == "--next-ca" ? value : options.NextCa;
                options.OnBoarding = args[i] == "--on-boarding" ? value : options.OnBoarding;
                options.TokenLifetime = args[i] == "--token-lifetime" ? TimeSpan.FromSeconds(seconds) : options.TokenLifetime;
                if (args[i] == "--replies")
                {
                    // {"authentication": {members of POST /authentication/}, "authorization": {members of GET /authorization/}}
                    var replies = JObject.Parse(File.ReadAllText(value));
                    options.AuthenticationReply = replies["authentication"] as JObject;
                    options.AuthorizationReply = replies["authorization"] as JObject;
                }
            }

            using (var stopped = new ManualResetEventSlim(false))
            using (var hosts = new StandInHosts(username, password, controllerPort, gatewayPort, options))
            {
                Action<PosixSignalContext> stop = context =>
                {
                    context.Cancel = true;
                    stopped.Set();
                };
                using (PosixSignalRegistration.Create(PosixSignal.SIGINT, stop))
                using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, stop))
                {
                    hosts.Start();
                    if (userCertificate != null)
                    {
                        File.WriteAllBytes(userCertificate, hosts.CreateUserCertificate());
                        Console.WriteLine($"user certificate {userCertificate} (PKCS#12, password '{password}')");
                    }

                    Console.WriteLine($"controller {hosts.ControllerUrl} (CA: GET /certificate-authority/ca/)");
                    Console.WriteLine($"gateway localhost:{hosts.Gateway.Port}");
                    Console.WriteLine($"user '{username}', provider '{StandInController.ProviderName}' ({hosts.ProviderId})");
                    StandInInput.ReadInBackground(Console.In, hosts.Gateway);
                    stopped.Wait();
                }
            }

            return 0;
        }
    }
}
