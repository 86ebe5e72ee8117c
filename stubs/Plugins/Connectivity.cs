// Stand-in for Plugin.Connectivity (Xam.Plugin.Connectivity): checks this machine's network for real.
// CALLERO_REACHABLE_HOST ("host:port"), when set, replaces the host and port asked of IsRemoteReachable
// (the app probes a fixed outside host that cannot be reached from here); unset, the given host is tried.
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public class ConnectivityChangedEventArgs : EventArgs
    {
    }

    public interface IConnectivity
    {
        bool IsConnected { get; }
        Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000);
        event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; set; } = new ConnectivityImplementation();
    }

    class ConnectivityImplementation : IConnectivity
    {
        public const string VariavelHost = "CALLERO_REACHABLE_HOST";

        // Connected = some network interface other than loopback/tunnel is up.
        public bool IsConnected => NetworkInterface.GetAllNetworkInterfaces().Any(n =>
            n.OperationalStatus == OperationalStatus.Up &&
            n.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
            n.NetworkInterfaceType != NetworkInterfaceType.Tunnel);

        // Tries a TCP connection to host:port within msTimeout. A URL given as host is reduced to its host name.
        public async Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000)
        {
            var destino = Environment.GetEnvironmentVariable(VariavelHost);
            if (!string.IsNullOrEmpty(destino))
            {
                var separador = destino.LastIndexOf(':');
                host = destino.Substring(0, separador);
                port = int.Parse(destino.Substring(separador + 1));
            }
            else if (Uri.TryCreate(host, UriKind.Absolute, out var uri))
            {
                host = uri.Host;
            }

            using (var cliente = new TcpClient())
            {
                try
                {
                    var conectar = cliente.ConnectAsync(host, port);
                    if (await Task.WhenAny(conectar, Task.Delay(msTimeout)) != conectar)
                        return false;
                    await conectar;
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        EventHandler<ConnectivityChangedEventArgs> conectividadeAlterada;
        bool ultimoEstado;

        // Raised when a network address change flips IsConnected; the machine is watched only while someone listens.
        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
        {
            add
            {
                lock (this)
                {
                    if (conectividadeAlterada == null)
                    {
                        ultimoEstado = IsConnected;
                        NetworkChange.NetworkAddressChanged += EnderecoAlterado;
                    }
                    conectividadeAlterada += value;
                }
            }
            remove
            {
                lock (this)
                {
                    conectividadeAlterada -= value;
                    if (conectividadeAlterada == null)
                        NetworkChange.NetworkAddressChanged -= EnderecoAlterado;
                }
            }
        }

        void EnderecoAlterado(object sender, EventArgs e)
        {
            EventHandler<ConnectivityChangedEventArgs> ouvintes;
            lock (this)
            {
                var estado = IsConnected;
                if (estado == ultimoEstado)
                    return;
                ultimoEstado = estado;
                ouvintes = conectividadeAlterada;
            }
            ouvintes?.Invoke(this, new ConnectivityChangedEventArgs());
        }
    }
}
