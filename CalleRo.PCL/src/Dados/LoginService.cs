using CalleRo.Domain.Entidades;
using CalleRo.Domain.Entidades.BowtieEntidades;
using System;
using System.Net.Http.Headers;
using System.Text;

namespace CalleRo.PCL.Dados
{
    public static class LoginService
    {
        /// <summary>
        /// POST URLLogin + "Login/" com "Authorization: Basic base64(usuario:senha)" e as coordenadas no corpo.
        /// Credenciais recusadas voltam como Status diferente de "OK" com a Mensagem.
        /// </summary>
        public static Login RealizarBasicLogin(string Username, string Password, string latt, string longt, string URLLogin)
        {
            var Basic = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(Username + ":" + Password)));

            return ServicoHttp.Post<Login>(URLLogin + "Login/", Basic, new { Latitude = latt, Longitude = longt }, "RealizarBasicLogin", "LoginService");
        }

        /// <summary>
        /// POST {username, password} do usuário logado (senha digitada, PasswordBowtie) para a URL de login do Bowtie.
        /// Devolve null quando o acesso é negado (StatusCode diferente de 0).
        /// </summary>
        public static BowtieLogin GetBowtie(string BowtieLoginURL)
        {
            var Credenciais = new { username = App.UsuarioLogado.UserName, password = App.UsuarioLogado.PasswordBowtie };

            BowtieLogin Retorno = ServicoHttp.Post<BowtieLogin>(BowtieLoginURL, null, Credenciais, "GetBowtie", "LoginService");

            return Retorno != null && Retorno.StatusCode == 0 ? Retorno : null;
        }
    }
}
