using System;
using System.IO;
using CalleRo.Domain;
using CalleRo.PCL.Dependency;
using Newtonsoft.Json;

namespace CalleRo.Host.Dependencias
{
    /// <summary>
    /// The signed-in user, the first-run flag and the last user name, kept as files in the data
    /// folder's "usuario" folder.
    /// </summary>
    public class SalvaUsuario : ISalvaUsuario
    {
        readonly string pasta;
        readonly Disco disco;

        public SalvaUsuario(string pastaDados, Disco disco)
        {
            pasta = Path.Combine(pastaDados, "usuario");
            this.disco = disco;
            Directory.CreateDirectory(pasta);
        }

        string ArquivoUsuario => Path.Combine(pasta, "usuario.json");
        string ArquivoUltimoUsuario => Path.Combine(pasta, "ultimo_usuario.txt");
        string ArquivoPrimeiraExecucao => Path.Combine(pasta, "primeira_execucao_feita");

        public Usuario LeDadosDisco() =>
            File.Exists(ArquivoUsuario) ? JsonConvert.DeserializeObject<Usuario>(File.ReadAllText(ArquivoUsuario)) : null;

        public void SalvaDadosDisco(Usuario usuario)
        {
            File.WriteAllText(ArquivoUsuario, JsonConvert.SerializeObject(usuario));
        }

        /// <summary>
        /// Ends the stored session: the saved user and the "usuarioLogado" entry go, so the next
        /// start shows the login form. The last user name stays (the next login compares with it).
        /// </summary>
        public void Logout()
        {
            File.Delete(ArquivoUsuario);
            disco.RemoverDisco("usuarioLogado");
        }

        public bool FirstRun() => !File.Exists(ArquivoPrimeiraExecucao);

        public void SetFirstRun()
        {
            File.WriteAllText(ArquivoPrimeiraExecucao, DateTime.Now.ToString("s"));
        }

        public void SalvarUltimoUsuario(String UserName)
        {
            File.WriteAllText(ArquivoUltimoUsuario, UserName);
        }

        public String BuscarUltimoUsuario() =>
            File.Exists(ArquivoUltimoUsuario) ? File.ReadAllText(ArquivoUltimoUsuario) : null;
    }
}
