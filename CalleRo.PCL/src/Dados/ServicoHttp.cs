using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace CalleRo.PCL.Dados
{
    /// <summary>
    /// Transporte comum dos serviços desta pasta: gzip,
    /// timeout de 9999 min, chamada bloqueante, status fora de 2xx vira Exception(ReasonPhrase)
    /// e toda falha é relançada como "Método: X <br/> Classe: Y <br/> " + mensagem.
    /// </summary>
    internal static class ServicoHttp
    {
        /// <summary>Cabeçalho "APP &lt;usuario;senha&gt;" das chamadas ao servidor após o login.</summary>
        internal static AuthenticationHeaderValue TokenAPP(string TokenAutenticacao)
        {
            return new AuthenticationHeaderValue("APP", TokenAutenticacao);
        }

        /// <summary>POST com o objeto em JSON; devolve a resposta lida como T.</summary>
        internal static T Post<T>(string URL, AuthenticationHeaderValue Autorizacao, object Dados, string Metodo, string Classe)
        {
            return Enviar<T>(HttpMethod.Post, URL, Autorizacao, Dados, Metodo, Classe);
        }

        /// <summary>GET sem corpo; devolve a resposta lida como T.</summary>
        internal static T Get<T>(string URL, AuthenticationHeaderValue Autorizacao, string Metodo, string Classe)
        {
            return Enviar<T>(HttpMethod.Get, URL, Autorizacao, null, Metodo, Classe);
        }

        private static T Enviar<T>(HttpMethod Verbo, string URL, AuthenticationHeaderValue Autorizacao, object Dados, string Metodo, string Classe)
        {
            try
            {
                if (Verbo == HttpMethod.Post && Dados == null)
                {
                    throw new Exception("Empty upload data");
                }

                T ConsultaResultado;
                HttpResponseMessage ResponseAPI;

                var httpClientHandler = new HttpClientHandler
                {
                    AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate,
                };

                using (var ClienteService = new HttpClient(httpClientHandler))
                {
                    ClienteService.Timeout = TimeSpan.FromMinutes(9999);
                    // Sem Autorizacao (chamadas antes do login) nenhum cabeçalho é enviado.
                    ClienteService.DefaultRequestHeaders.Authorization = Autorizacao;
                    ClienteService.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));

                    var taskResponse = Verbo == HttpMethod.Post
                        ? ClienteService.PostAsync(URL, new StringContent(JsonConvert.SerializeObject(Dados), Encoding.UTF8, "application/json"))
                        : ClienteService.GetAsync(URL);
                    taskResponse.Wait();

                    ResponseAPI = taskResponse.Result;
                }
                if (!ResponseAPI.IsSuccessStatusCode)
                {
                    throw new Exception(ResponseAPI.ReasonPhrase);
                }
                using (Stream ConsultaStream = ResponseAPI.Content.ReadAsStreamAsync().Result)
                {
                    using (StreamReader sReader = new StreamReader(ConsultaStream))
                    {
                        using (JsonTextReader Leitor = new JsonTextReader(sReader))
                        {
                            var serializerJSON = new JsonSerializer
                            {
                                DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                            };
                            ConsultaResultado = serializerJSON.Deserialize<T>(Leitor);
                        }
                    }
                }
                return ConsultaResultado;
            }
            catch (Exception ex)
            {
                throw new Exception("Método: " + Metodo + " <br/> Classe: " + Classe + " <br/> " + ex.Message);
            }
        }
    }
}
