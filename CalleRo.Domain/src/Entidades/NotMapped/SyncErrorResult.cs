/*
 * Pairs a Grupo label with an error text. The only constructor takes both, and the second value is
 * read back through DescricaoErro.
 */
namespace CalleRo.Domain.Entidades.NotMapped
{
    public class SyncErrorResult
    {
        private string _grupo;

        public string Grupo
        {
            get { return _grupo; }
            set { _grupo = value; }
        }

        private string _descricao;

        public string DescricaoErro
        {
            get { return _descricao; }
            set { _descricao = value; }
        }

        public SyncErrorResult(string grupo, string Descricao)
        {
            this._grupo = grupo;
            this._descricao = Descricao;
        }
    }
}
