/*
 * Checks expiration for a user. A null user counts as neither expired nor expirable.
 */
using System;
using CalleRo.PCL;
using CalleRo.PCL.Auxiliar;
using CalleRo.PCL.Banco.Repositorios;
using Xamarin.Forms;
using CalleRo.PCL.Dependency;
using CalleRo.Domain;

namespace CalleRo.PCL.Auxiliar
{
    public static class UsuarioAuxiliar
    {
	    public static bool CheckarUsuarioExpirado(Usuario Usuario)
	    {
			if (Usuario == null)
				return false;

			var expiracao = Usuario.Expiracao;

			// The boundary is inclusive: local time equal to Expiracao already counts as expired.
			if (DateTime.Now >= expiracao)
			{
				return true;
			}

			return false;
	    }

		public static bool CheckarUsuarioExpiravel(Usuario Usuario)
		{
			if (Usuario == null)
				return false;

			var expiracao = Usuario.Expiracao;

			// This fixed sentinel date marks a user that never expires. Any other date counts as
			// expirable.
			if (expiracao.Day == 1 && expiracao.Month == 1 && expiracao.Year == 1900)
			{
				return false;
			}

			return true;
		}
    }
}
