using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using CalleRo.Domain.Entidades.NotMapped;
using CalleRo.PCL.Dependency;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CalleRo.Host.Dependencias
{
    /// <summary>
    /// Keyed objects kept as JSON files (one per key) in the data folder's "disco" folder, and the
    /// folders for downloaded and saved images.
    /// </summary>
    public class Disco : IDisco
    {
        internal static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        readonly string pastaChaves;
        readonly string pastaRaiz;

        public Disco(string pastaDados)
        {
            pastaChaves = Path.Combine(pastaDados, "disco");
            pastaRaiz = Path.Combine(pastaDados, "imagens");
            Directory.CreateDirectory(pastaChaves);
            Directory.CreateDirectory(pastaRaiz);
            Directory.CreateDirectory(RetornarPastaRaizPerigos());
        }

        string Arquivo(string Chave) => Path.Combine(pastaChaves, Chave + ".json");

        public void SalvarDisco(Object Objeto, string Chave)
        {
            File.WriteAllText(Arquivo(Chave), JsonConvert.SerializeObject(Objeto));
        }

        /// <summary>
        /// A stored bool, number or text comes back as that value; a stored object or list comes
        /// back as its JSON text (callers deserialize it from ToString()); a missing key as null.
        /// </summary>
        public Object RetornaDisco(string Chave)
        {
            var arquivo = Arquivo(Chave);
            if (!File.Exists(arquivo))
                return null;

            using (var leitor = new JsonTextReader(new StringReader(File.ReadAllText(arquivo))) { DateParseHandling = DateParseHandling.None })
            {
                var valor = JToken.ReadFrom(leitor);
                return valor is JValue simples ? simples.Value : valor.ToString(Formatting.None);
            }
        }

        /// <summary>Removes the value kept under the key.</summary>
        public void RemoverDisco(string Chave)
        {
            File.Delete(Arquivo(Chave));
        }

        public string RetornarPastaRaiz() => pastaRaiz;

        public string RetornarPastaRaizPerigos() => Path.Combine(pastaRaiz, "perigos");

        /// <summary>Downloads each item's URL by HTTP into the root folder under its name.</summary>
        public void BaixarItens(List<Download> Downloads)
        {
            foreach (var item in Downloads)
            {
                if (string.IsNullOrEmpty(item.URL) || string.IsNullOrEmpty(item.Nome))
                    continue;
                Baixar(item.URL, Path.Combine(pastaRaiz, item.Nome));
            }
        }

        /// <summary>Downloads the URL into the file; false (and no file) when the download fails.</summary>
        internal static bool Baixar(string url, string arquivo)
        {
            try
            {
                var bytes = Http.GetByteArrayAsync(url).GetAwaiter().GetResult();
                File.WriteAllBytes(arquivo, bytes);
                return true;
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is System.Threading.Tasks.TaskCanceledException || ex is UriFormatException || ex is InvalidOperationException)
            {
                Console.Error.WriteLine($"[download] {url}: {ex.Message}");
                return false;
            }
        }

        public string RetornarExtensao(string Nome) => Path.GetExtension(Nome);
    }
}
