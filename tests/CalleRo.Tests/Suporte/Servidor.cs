/*
 * Starts the stub server as a child dotnet process on an OS-chosen loopback port and reads its
 * stdout until it announces its address. That address becomes the API base URL and the host:port
 * used for the connectivity probe. The DLL path is built from the solution root and the
 * configuration the tests were built with. Compartilhado creates one instance on first use for
 * every test to reuse, and the child process is killed on Dispose or when the test process exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace CalleRo.Tests.Suporte
{
    /// <summary>
    /// stubs/Server started on a free loopback port for the tests of this process.
    /// </summary>
    public sealed class Servidor : IDisposable
    {
        static Servidor compartilhado;

        readonly Process processo;

        /// <summary>Base address of the API, e.g. http://127.0.0.1:PORT/SELSAVIO/ws/api/.</summary>
        public string URLLogin { get; }

        /// <summary>host:port, for the connectivity probe (CALLERO_REACHABLE_HOST).</summary>
        public string HostPorta { get; }

        /// <summary>The server every test of this process shares.</summary>
        public static Servidor Compartilhado => compartilhado ?? (compartilhado = new Servidor());

        public Servidor(string argumentos = "")
        {
            // Assumes the tests build the stub server in the same configuration, under net10.0.
            var dll = Path.Combine(Raiz(), "stubs", "Server", "bin", Configuracao(), "net10.0", "Server.dll");
            // Port 0 lets the OS pick a free port, which is why the address has to be read from
            // the server's output.
            processo = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls http://127.0.0.1:0 {argumentos}")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(dll),
            });
            // Ensures the child process does not outlive the test process.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Dispose();

            string linha;
            while ((linha = processo.StandardOutput.ReadLine()) != null)
            {
                var pronto = Regex.Match(linha, @"ready on (http://([^/]+)/\S*)");
                if (pronto.Success)
                {
                    URLLogin = pronto.Groups[1].Value;
                    HostPorta = pronto.Groups[2].Value;
                    // Keeps draining stdout in the background so the child does not block once the
                    // redirected pipe buffer fills.
                    processo.StandardOutput.ReadToEndAsync();
                    return;
                }
            }
            // Reached when stdout closes before any ready line was printed.
            throw new InvalidOperationException("stubs/Server did not start");
        }

        public void Dispose()
        {
            if (!processo.HasExited)
                processo.Kill(true);
        }

        /// <summary>The folder of CalleRo.sln.</summary>
        public static string Raiz()
        {
            var pasta = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the test output folder until it finds the folder holding CalleRo.sln.
            while (!File.Exists(Path.Combine(pasta.FullName, "CalleRo.sln")))
                pasta = pasta.Parent;
            return pasta.FullName;
        }

        /// <summary>
        /// For an output folder of bin/Debug/net10.0/, the name of the parent folder is "Debug".
        /// </summary>
        static string Configuracao() => new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
    }
}
