/*
 * Contract for disk storage: saving and reading objects by key, reporting root folders,
 * downloading Download items, and giving a name's extension.
 */
using CalleRo.Domain.Entidades.NotMapped;
using System;
using System.Collections.Generic;

namespace CalleRo.PCL.Dependency
{
    public interface IDisco
    {
        void SalvarDisco(Object Objeto, string Chave);

        Object RetornaDisco(string Chave);

        string RetornarPastaRaiz();

        string RetornarPastaRaizPerigos();

        void BaixarItens(List<Download> Downloads);

        string RetornarExtensao(string Nome);
    }
}
