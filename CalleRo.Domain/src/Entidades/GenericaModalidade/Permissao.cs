/*
 * Holds, for one Tela value, the four flags Criar, Editar, Excluir and Navegar, each false until
 * set.
 */
namespace CalleRo.Domain.Entidades.GenericaModalidade
{
    public class Permissao
    {
        public string Tela { get; set; }
        public bool Criar { get; set; }
        public bool Editar { get; set; }
        public bool Excluir { get; set; }
        public bool Navegar { get; set; }

        public Permissao(){}
    }
}
