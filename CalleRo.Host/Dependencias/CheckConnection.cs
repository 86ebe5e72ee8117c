using System;
using System.Net.Sockets;
using CalleRo.PCL.Dependency;

namespace CalleRo.Host.Dependencias
{
    /// <summary>
    /// A real reachability check: a TCP connection to the address's host and port within 5 s.
    /// CALLERO_REACHABLE_HOST ("host:port"), when set, replaces the host asked for (the app names
    /// a fixed outside host that cannot be reached from here), as the connectivity stand-in does.
    /// </summary>
    public class CheckConnection : ICheckConnection
    {
        public const string VariavelHost = "CALLERO_REACHABLE_HOST";
        const int TempoLimiteMs = 5000;

        public bool CheckInternet(string URL)
        {
            string host;
            int porta;
            var destino = Environment.GetEnvironmentVariable(VariavelHost);
            if (!string.IsNullOrEmpty(destino))
            {
                var separador = destino.LastIndexOf(':');
                host = destino.Substring(0, separador);
                porta = int.Parse(destino.Substring(separador + 1));
            }
            else if (Uri.TryCreate(URL, UriKind.Absolute, out var uri) && !string.IsNullOrEmpty(uri.Host))
            {
                host = uri.Host;
                porta = uri.Port;
            }
            else
            {
                host = URL.TrimEnd('/');
                porta = 80;
            }

            using (var cliente = new TcpClient())
            {
                try
                {
                    return cliente.ConnectAsync(host, porta).Wait(TempoLimiteMs) && cliente.Connected;
                }
                catch (AggregateException)
                {
                    return false;
                }
            }
        }
    }
}
