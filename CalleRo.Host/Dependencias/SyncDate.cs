using System;
using System.IO;
using CalleRo.PCL.Dependency;

namespace CalleRo.Host.Dependencias
{
    /// <summary>The time of the last sync, kept as text in a file of the data folder.</summary>
    public class SyncDate : ISyncDate
    {
        readonly string arquivo;

        public SyncDate(string pastaDados)
        {
            arquivo = Path.Combine(pastaDados, "ultimo_sync.txt");
        }

        /// <summary>The stored time (readable by Convert.ToDateTime), or null before the first sync.</summary>
        public String LeUltimoSync() => File.Exists(arquivo) ? File.ReadAllText(arquivo) : null;

        public void SetaUltimoSync()
        {
            File.WriteAllText(arquivo, DateTime.Now.ToString("s"));
        }
    }
}
