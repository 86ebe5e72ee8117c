// This machine's implementations of the app's platform services (CalleRo.PCL/src/Dependency),
// registered in DependencyService the way the phone head registers its own.
using System;
using System.IO;
using CalleRo.PCL.Dependency;
using Xamarin.Forms;

namespace CalleRo.Host.Dependencias
{
    public static class Registro
    {
        public const string VariavelPastaDados = "CALLERO_DATA";

        /// <summary>
        /// The app's data folder: <paramref name="pasta"/>, else CALLERO_DATA, else CalleRo under the
        /// user's local data folder.
        /// </summary>
        public static string PastaDados(string pasta = null) =>
            pasta
            ?? Environment.GetEnvironmentVariable(VariavelPastaDados)
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CalleRo");

        /// <summary>
        /// Registers every platform service; call before the first repository is touched (they open
        /// their SQLite connection in a static initialiser) and before <c>new App()</c>.
        /// </summary>
        public static void Registrar(string pastaDados = null)
        {
            var pasta = PastaDados(pastaDados);
            Directory.CreateDirectory(pasta);

            var disco = new Disco(pasta);
            DependencyService.RegisterSingleton<ISQLiteFile>(new SQLiteFile(pasta));
            DependencyService.RegisterSingleton<IDisco>(disco);
            DependencyService.RegisterSingleton<ISalvaUsuario>(new SalvaUsuario(pasta, disco));
            DependencyService.RegisterSingleton<ISyncDate>(new SyncDate(pasta));
            DependencyService.RegisterSingleton<IImagem>(new Imagem(disco));
            DependencyService.RegisterSingleton<IFotosDisco>(new FotosDisco());
            DependencyService.RegisterSingleton<IBaseUrl>(new BaseUrl());
            DependencyService.RegisterSingleton<ICheckConnection>(new CheckConnection());
            DependencyService.RegisterSingleton<IReflectionHelper>(new ReflectionHelper());
            DependencyService.RegisterSingleton<IBateriaService>(new BateriaService());
            DependencyService.RegisterSingleton<IAudio>(new Audio());
            DependencyService.RegisterSingleton<ILayoutService>(new LayoutService());
            DependencyService.RegisterSingleton<IAuthenticator>(new Authenticator());
        }
    }
}
