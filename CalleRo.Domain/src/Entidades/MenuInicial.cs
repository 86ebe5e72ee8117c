/*
 * Simple EntityBase subclass holding a description and two counts; Validar is overridden with an
 * empty body, so validating it does nothing.
 */
using System;

namespace CalleRo.Domain.Entidades
{
    public class MenuInicial : EntityBase
    {
        public MenuInicial() { }
        public int MenuInicialId { get; set; }
        public String Descricao { get; set; }
        public int Realizado { get; set; }
        public int Total { get; set; }

        public override void Validar()
        {
        }
    }
}
