/*
 * Keeps static caches of machines, LOTOs and energies taken from their repositories, each loaded
 * on first read. It holds the current selection (hierarchy, LOTO, machine, process). It converts
 * option lists to and from strings joined by "|;|". It also builds one result row per machine of a
 * unit. AtualizarDados reloads only the LOTO and machine caches; the energy cache changes only
 * through its setter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalleRo.PCL.Banco.Repositorios;
using CalleRo.PCL.Banco.Repositorios.LOTOQuerys;
using CalleRo.PCL.Dependency;
using CalleRo.PCL.Langs;
using CalleRo.Domain;
using CalleRo.Domain.Entidades.LOTOS;
using Xamarin.Forms;
using CalleRo.Domain.Entidades;

namespace CalleRo.PCL.Auxiliar
{
	public static class LOTOSAuxiliar
	{
		/// <summary>
		/// A null backing field means not loaded yet. The getters fill it from the repository on
		/// first read, so assigning null forces a reload on the next read.
		/// </summary>
		static List<Maquina> TodasMaquinasLOTO_;
		static List<LOTO> TodosLotos_;
		static List<EnergiaLOTO> TodasEnergiasLOTO_;

		public static List<Maquina> TodasMaquinasLOTO
		{
			get
			{
				if (TodasMaquinasLOTO_ == null)
					TodasMaquinasLOTO_ = LOTOMaquinaRepository.GetAll();

				return TodasMaquinasLOTO_;
			}
			set { TodasMaquinasLOTO_ = value; }
		}

		public static List<LOTO> TodosLotos
		{
			get
			{
				if (TodosLotos_ == null)
					TodosLotos_ = LOTORepository.GetAll();

				return TodosLotos_;
			}
			set { TodosLotos_ = value; }
		}

		public static List<EnergiaLOTO> TodasEnergiasLOTO
		{
			get
			{
				if (TodasEnergiasLOTO_ == null)
					TodasEnergiasLOTO_ = LOTOEnergiaRepository.GetAll();

				return TodasEnergiasLOTO_;
			}
			set { TodasEnergiasLOTO_ = value; }
		}

        public static string HierarquiaLotoAtual { get; set; }

        public static LOTO LOTOAtual { get; set; }
        public static Maquina MaquinaAtual { get; set; }
        public static Unidade ProcessoAtual { get; set; }

        /// <summary>
        /// The energy cache is not refreshed here.
        /// </summary>
        public static void AtualizarDados()
        {
            TodosLotos = LOTORepository.GetAll();
            TodasMaquinasLOTO = LOTOMaquinaRepository.GetAll();
        }

		//Transforma a string de opções em uma lista de opções para o cliente
		public static List<string> SplitOpcoesLOTO(string Variaveis)
		{
			// A null, empty or whitespace-only string gives an empty list.
			if (Variaveis == null
				|| string.IsNullOrEmpty(Variaveis.Trim()))
			{
				return new List<string>();
			}

			// Empty entries are kept: "a|;||;|b" becomes ["a", "", "b"].
			var lstProcessosVariaveisResult = Variaveis.Split(new string[] { "|;|" }, StringSplitOptions.None);

			return new List<string>(lstProcessosVariaveisResult);
		}

		//Transforma a lista de opções em uma string para salvar no banco
		public static string ConcatenarOpcoesLOTO(List<string> Variaveis)
		{
			// Empty strings are dropped before joining, so ["a", "", "b"] becomes "a|;|b". If
			// nothing remains, the result is null rather than an empty string. Whitespace-only
			// entries are kept.
			var ret = string.Join("|;|", Variaveis.Where(x => x != "").ToList());

			if (!string.IsNullOrEmpty(ret))
				return ret;

			return null;
		}

		/// <summary>
		/// Rows follow cache order, one per machine whose Unidade equals oidUnidade. Each machine
		/// is paired with the first LOTO whose Maquina equals the machine OID. A machine without a
		/// LOTO gets a blank LOTO, so its LOTO fields hold default values.
		/// </summary>
		public static List<ResultadoMaquinaLOTO> RetornarResultadoMaquinaLotos(int oidUnidade)
		{
			try
			{
				List<Maquina> maquinas = TodasMaquinasLOTO.Where(x => x.Unidade == oidUnidade).ToList();
				List<ResultadoMaquinaLOTO> results = new List<ResultadoMaquinaLOTO>();

				foreach (Maquina mq in maquinas)
				{
					LOTO loto = TodosLotos.Where(x => x.Maquina == mq.OID).FirstOrDefault();

					if (loto == null)
						loto = new LOTO();

					results.Add(new ResultadoMaquinaLOTO
					{
						OIDMaquina = mq.OID,
						DescricaoMaquina = mq.Descricao,
						AtivoMaquina = mq.Ativo,
						OIDLOTO = loto.OID,
						MobileIDLOTO = loto.MobileID,
						DataEmissaoLOTO = loto.DataEmissao,
						UsuarioEmissaoLOTO = loto.UsuarioEmissao
					});
				}

				return results;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
	}
}
