/*
 * Holds the result of a user directory lookup: a message, the username and the credentials.
 */
namespace CalleRo.Domain.Entidades.Sincronismo.Auth
{
    public class RetornoUsuarioAD
    {
        public string Mensagem { get; set; }

        public string Username { get; set; }

        public string Credenciais { get; set; }
    }
}
