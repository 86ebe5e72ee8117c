/*
 * Contract for storing a Usuario on disk, logging out, tracking a first-run flag, and remembering
 * the last user name.
 */
using System;
using CalleRo.Domain;

namespace CalleRo.PCL.Dependency
{
    public interface ISalvaUsuario
    {
        Usuario LeDadosDisco();

        void SalvaDadosDisco(Usuario usuario);

        void Logout();

        bool FirstRun();

        void SetFirstRun();

        void SalvarUltimoUsuario(String UserName);

        String BuscarUltimoUsuario();
    }
}
