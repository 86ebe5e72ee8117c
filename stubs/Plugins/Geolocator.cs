// Stand-in for Plugin.Geolocator (Xam.Plugin.Geolocator): the position of this machine is the one given by the
// environment variable CALLERO_POSITION ("lat,lng", invariant culture). Unset: no geolocation on this machine.
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    /// <summary>
    /// Only latitude and longitude are kept; the plugin's Position also has accuracy, altitude,
    /// heading, speed and a timestamp.
    /// </summary>
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }
        bool IsGeolocationAvailable { get; }
        bool IsGeolocationEnabled { get; }
        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; set; } = new GeolocatorImplementation();
    }

    class GeolocatorImplementation : IGeolocator
    {
        public const string VariavelPosicao = "CALLERO_POSITION";

        static string Posicao => Environment.GetEnvironmentVariable(VariavelPosicao);

        public double DesiredAccuracy { get; set; } = 100;

        public bool IsGeolocationAvailable => !string.IsNullOrEmpty(Posicao);

        public bool IsGeolocationEnabled => !string.IsNullOrEmpty(Posicao);

        // No position source: null. A malformed setting throws FormatException.
        public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
        {
            // Timeout, includeHeading and DesiredAccuracy go unused here; the plugin waits up to
            // the timeout for a fix.
            token?.ThrowIfCancellationRequested();
            var posicao = Posicao;
            if (string.IsNullOrEmpty(posicao))
                return Task.FromResult<Position>(null);

            var partes = posicao.Split(',');
            if (partes.Length != 2)
                throw new FormatException(VariavelPosicao + " deve ser \"latitude,longitude\".");

            return Task.FromResult(new Position
            {
                Latitude = double.Parse(partes[0].Trim(), CultureInfo.InvariantCulture),
                Longitude = double.Parse(partes[1].Trim(), CultureInfo.InvariantCulture)
            });
        }
    }
}
