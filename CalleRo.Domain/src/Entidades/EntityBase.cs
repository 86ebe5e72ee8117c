/*
 * Abstract base that forces subclasses to implement Validar and gives them two shared properties.
 */
using System;

namespace CalleRo.Domain.Entidades
{
    public abstract class EntityBase
    {
        public abstract void Validar();
        public DateTime DataCadastro { get; set; }
        public bool Excluido { get; set; }
    }
}
