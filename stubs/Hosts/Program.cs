// Stand-in hosts (not the product's servers): the program that runs the stand-in controller and
// gateway until Ctrl-C or SIGTERM.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace StandIn.Hosts
{
    /// <summary>
    /// dotnet run --project stubs/Hosts -- [--controller-port N] [--gateway-port N]
    /// [--username U] [--password P]; ports default to 0 (the system picks), the user to
    /// user/password. Prints the addresses once both listen.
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
            string userCertificate = null;
            for (var i = 0; i < args.Length; i += 2)
            {
                var value = i + 1 < args.Length ? args[i + 1] : null;
                var known = value != null && (args[i] == "--username" || args[i] == "--password" || args[i] == "--user-certificate" ||
                                              (args[i] == "--controller-port" && int.TryParse(value, out controllerPort)) ||
                                              (args[i] == "--gateway-port" && int.TryParse(value, out gatewayPort)));
                if (!known)
                {
                    Console.Error.WriteLine("usage: Hosts [--controller-port N] [--gateway-port N] [--username U] [--password P] [--user-certificate FILE]");
                    return 2;
                }

                username = args[i] == "--username" ? value : username;
                password = args[i] == "--password" ? value : password;
                userCertificate = args[i] == "--user-certificate" ? value : userCertificate;
            }

            using (var stopped = new ManualResetEventSlim(false))
            using (var hosts = new StandInHosts(username, password, controllerPort, gatewayPort))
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
                    stopped.Wait();
                }
            }

            return 0;
        }
    }
}
