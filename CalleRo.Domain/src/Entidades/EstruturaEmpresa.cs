/*
 * Plain data record with no SQLite or JSON attributes applied. EstruturaSuperior is nullable, so
 * an entry can have no superior, while every other numeric field always holds a value.
 */
using Newtonsoft.Json;
using SQLite.Net.Attributes;

namespace CalleRo.Domain.Entidades
{
    public class EstruturaEmpresa
    {
        public int EstruturaEmpresaId { get; set; }

        public int LocalFisicoId { get; set; }

        public string HierarquiaEstrutura { get; set; }

        public string Descricao { get; set; }

        public int? EstruturaSuperior { get; set; }

        public int Responsavel { get; set; }

        public int Tarefa { get; set; }
                 
        public float ValorInicialProgresso { get; set; }

        public int GCRecord { get; set; }
    }
}
