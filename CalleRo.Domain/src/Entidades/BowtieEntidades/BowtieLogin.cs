/*
 * Holds the result of a bowtie login: the user's identity, an access token, and the API status
 * code and message.
 */
using Newtonsoft.Json;
using SQLite.Net.Attributes;

namespace CalleRo.Domain.Entidades.BowtieEntidades
{
    public class BowtieLogin
    {
        public string id { get; set; }
        public string nome { get; set; }
        public string username { get; set; }
        public string email { get; set; }
        public string accessToken { get; set; }
        public int StatusCode { get; set; }
        public string StatusMessage { get; set; }
        public bool Pendente { get; set; }

        public BowtieLogin()
        {
            // This is the same as the bool default; it only makes the starting state explicit.
            Pendente = false;
        }
    }
}
