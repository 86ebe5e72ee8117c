using System;
using System.Collections.Generic;
using CalleRo.Domain.Entidades;
using CalleRo.PCL.Banco.Repositorios;

namespace CalleRo.PCL.Auxiliar
{
	public static class TarefaWCMAuxiliar
	{
		static List<TarefaWCM> TodasTarefasWCM_;

		public static List<TarefaWCM> TodasTarefasWCM
		{
			get
			{
				if (TodasTarefasWCM_ == null)
					TodasTarefasWCM = TarefaWCMRepository.Get();

				return TodasTarefasWCM_;
			}
			set { TodasTarefasWCM_ = value; }
		}

		public static void UpdateTarefaWCM(TarefaWCM TarefaWCM)
		{
			try
			{
				// A server ID takes priority over MobileID for the match. When no match exists,
				// FindIndex returns -1, the assignment throws, and the catch ignores the update.
				if (TarefaWCM.IDTarefaWCM != 0)
				{
					//Atualização acontece apos envio para o servidor como a alteração agora afeta outras telas, então preciso fazer o update apos um envio, assim ele sempre fazia o update
					//quando deveria ser insert
					int index = TodasTarefasWCM.FindIndex(t => t.IDTarefaWCM == TarefaWCM.IDTarefaWCM);
					TodasTarefasWCM[index] = TarefaWCM;
				}
				else if (TarefaWCM.MobileID != String.Empty)
				{
					int index = TodasTarefasWCM.FindIndex(t => t.MobileID == TarefaWCM.MobileID);
					TodasTarefasWCM[index] = TarefaWCM;
				}
			}
			catch (Exception ex)
			{

			}
		}
	}
}
