/*
 * User data holder that combines credentials, server addresses, tokens, feature flags and a nested
 * ConfiguracaoRootObject. It has no validation, and Descricao simply returns Nome.
 */
using Newtonsoft.Json;
using CalleRo.Domain.Entidades;
using CalleRo.Domain.Entidades.GenericaModalidade;
using System;
using System.Collections.Generic;

namespace CalleRo.Domain
{
    public class Usuario
    {
        public Guid Oid { get; set; }

        public ConfiguracaoRootObject Config { get; set; }

        public int UsuarioId { get; set; }

        public string UserName { get; set; }

        public string Nome { get; set; }

        /// <summary>
        /// Alias of Nome, kept out of JSON.
        /// </summary>
        [JsonIgnore]
        public string Descricao
        {
            get { return Nome; }
        }

        public string Password { get; set; }

        public string Idioma { get; set; }

        /// <summary>
        /// Typed as DateTime, while Login.Expiracao is a string.
        /// </summary>
        public DateTime Expiracao { get; set; }

        /// <summary>
        /// Public field backing UrlServidor, so a write through either name is seen by both.
        /// Newtonsoft serializes public fields by default, so JSON can carry both names.
        /// </summary>
        public string _URLServidor;
        
        public string UrlServidor
        {
            get
            {
                return _URLServidor;
            }

            set
            {
                _URLServidor = value;
            }
        }

        public string TokenQRCode { get; set; }

        public string UrlLogin { get; set; }

        public string Latitude { get; set; }

        public string Longitude { get; set; }

        public string Cliente { get; set; }

        public string URLBase { get; set; }

        public string TokenAutenticacao { get; set; }

        public bool AssessmentORLAPAWCM { get; set; }

        public bool AssessmentWCM { get; set; }

        public bool PredictionWCM { get; set; }

        public bool AssessmentWCMOpcoes { get; set; }

        public List<Permissao> Permissoes { get; set; }

        public string PasswordBowtie { get; set; }
    }
}
