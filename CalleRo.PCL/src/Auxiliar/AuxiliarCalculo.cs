/*
 * Triggers a risk-factor recalculation once for each distinct unit among the given mappings,
 * ignoring mappings whose Acao is "D". Null or empty input does nothing, and any failure is
 * rethrown with the method and class names prepended.
 */
using CalleRo.Domain.Entidades;
using CalleRo.PCL.Banco.Repositorios;
using CalleRo.PCL.Banco.Repositorios.SELSAVIOQuerys;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalleRo.PCL.Auxiliar
{
	public static class AuxiliarCalculo
	{
		public static void ProcessarCalculosFatorRisco(List<Mapeamento> Mapeamentos)
		{
			try
			{
				if (Mapeamentos == null || Mapeamentos.Count <= 0)
				{
					return;
				}

				var Mapeamentos_ = Mapeamentos.Where(X => X.Acao != "D").ToList();

				//Verificar se as listas são válidas
				if (Mapeamentos_ == null || Mapeamentos_.Count <= 0)
				{
					return;
				}

				//Capturar as unidades distintas dos mapeamentos
				foreach (var Unidade in Mapeamentos_.GroupBy(x => x.Unidade).Select(y => y.First()))
				{
					FatorRiscoRepository.AtualizarFatorRisco(Convert.ToInt32(Unidade.Unidade));
				}
			}
			catch (Exception X)
			{
				throw new Exception("Método: ProcessarCalculosFatorRisco <br/> " + "Classe: AuxiliarCalculo <br/> " + X.Message);
			}
		}
	}
}
