/*
 * Plain record linking three integer fields; it carries no SQLite or JSON attributes.
 */
namespace CalleRo.Domain.Entidades
{
    public class UsuarioNivelAcesso
    {
        public int UsuarioNivelAcessoId { get; set; }
        public int EstruturasNivelAcesso { get; set; }
        public int UsuariosNivelAcesso { get; set; }
    }
}
