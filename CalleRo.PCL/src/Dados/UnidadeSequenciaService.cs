/*
 * Sends a list of UnidadeSequencia records as JSON in one blocking HTTP POST and returns the list
 * the server sends back. The request carries the token under the "APP" authorization scheme and
 * asks for gzip, and the handler decompresses gzip or deflate replies. The reply body is
 * deserialized from a stream with dates read as UTC. Any failure, including a non-success status,
 * is rethrown as a new Exception whose message names the method and class.
 */
using CalleRo.Domain.Entidades;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace CalleRo.PCL.Dados
{
    public static class UnidadeSequenciaService
    {
        public static List<UnidadeSequencia> Post(string URL, string TokenAutenticacao, List<UnidadeSequencia> Post)
        {
            try
            {
                // Only a null list is rejected; an empty list is still posted and serialized as
                // [].
                if (Post == null)
                {
                    throw new Exception("Empty upload data");
                }
                else
                {
                    List<UnidadeSequencia> ConsultaResultado = new List<UnidadeSequencia>();

                    var ConsultaJSON = new StringContent(JsonConvert.SerializeObject(Post), Encoding.UTF8, "application/json");
                    HttpResponseMessage ResponseAPI;

                    var httpClientHandler = new HttpClientHandler
                    {
                        AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate,
                    };

                    using (var ClienteService = new HttpClient(httpClientHandler))
                    {
                        // 9999 minutes is about 6.9 days, so the client effectively waits that
                        // long before timing out.
                        ClienteService.Timeout = TimeSpan.FromMinutes(9999);
                        ClienteService.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("APP", TokenAutenticacao);
                        ClienteService.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));

                        var taskResponse = ClienteService.PostAsync(URL, ConsultaJSON);
                        // Wait blocks the calling thread until the response arrives; a faulted
                        // task throws an AggregateException, which the catch below wraps.
                        taskResponse.Wait();

                        ResponseAPI = taskResponse.Result;
                    }
                    // PostAsync buffers the whole body by default, so the content stays readable
                    // after the client is disposed.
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
                                // A body of JSON null deserializes to null, so callers can receive
                                // null instead of a list.
                                ConsultaResultado = serializerJSON.Deserialize<List<UnidadeSequencia>>(Leitor);
                            }
                        }
                    }
                    return ConsultaResultado;
                }
            }
            catch (Exception ex)
            {
                // Only the message is kept, joined with <br/> separators; the original exception
                // and its stack trace are not attached.
                throw new Exception("Método: Post <br/> Classe: UnidadeSequenciaService <br/> " + ex.Message);
            }
        }
    }
}
