// Stand-in for Plugin.DeviceInfo (Xam.Plugin.DeviceInfo): answers from the running program and this machine.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Plugin.DeviceInfo.Abstractions;

namespace Plugin.DeviceInfo.Abstractions
{
    /// <summary>
    /// Linux is not in the plugin's Platform enum, and that enum's Android and iOS are absent here.
    /// </summary>
    public enum Platform { Unknown, Windows, Linux, macOS }

    public interface IDeviceInfo
    {
        string AppVersion { get; }
        string AppBuild { get; }
        Platform Platform { get; }
        string Model { get; }
        string Version { get; }
        string Id { get; }
        string Manufacturer { get; }
    }
}

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static IDeviceInfo Current { get; set; } = new DeviceInfoImplementation();
    }

    class DeviceInfoImplementation : IDeviceInfo
    {
        // Version of the entry assembly (the program that runs the app): "major.minor.build" and the revision as build number.
        static Version VersaoPrograma => Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0, 0, 0);

        public string AppVersion => VersaoPrograma.ToString(3);

        public string AppBuild => VersaoPrograma.Revision.ToString();

        public Platform Platform
        {
            get
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux)) return Platform.Linux;
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return Platform.Windows;
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) return Platform.macOS;
                return Platform.Unknown;
            }
        }

        public string Model => LerArquivo("/sys/class/dmi/id/product_name") ?? "Unknown";

        public string Version => Environment.OSVersion.Version.ToString();

        /// <summary>
        /// Id is /etc/machine-id, or the machine name when that file is unreadable or empty.
        /// </summary>
        public string Id => LerArquivo("/etc/machine-id") ?? Environment.MachineName;

        public string Manufacturer => LerArquivo("/sys/class/dmi/id/sys_vendor") ?? "Unknown";

        static string LerArquivo(string caminho)
        {
            try
            {
                var texto = File.ReadAllText(caminho).Trim();
                return texto.Length == 0 ? null : texto;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
