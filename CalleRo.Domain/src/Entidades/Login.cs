/*
 * Carrier for login data: credentials, language, expiry and server address, plus a nested
 * ConfiguracaoRootObject and a permission list, with no attributes or logic. Expiracao is text
 * here, whereas Usuario holds it as a DateTime.
 */
using CalleRo.Domain.Entidades.GenericaModalidade;
using System.Collections.Generic;

namespace CalleRo.Domain.Entidades
{
    public class Login
    {
        public string Status { get; set; }

        public string Mensagem { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string Idioma { get; set; }

        public string Expiracao { get; set; }

        public string UrlServidor { get; set; }

        public ConfiguracaoRootObject Configuracao { get; set; }

        public List<Permissao> Permissoes { get; set; }
    }
}
