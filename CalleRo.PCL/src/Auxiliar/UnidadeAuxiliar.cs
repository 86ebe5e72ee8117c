/*
 * Walks the unit tree held in a lazily loaded static list of all units. It collects a unit's
 * descendants, builds the "A > B" path of its ancestors, and produces one mapping result per risk
 * class for a unit. The list is shared by these methods and loaded on first use, so later
 * repository changes are not seen until TodasUnidades is reset.
 */
using CalleRo.Domain.Entidades;
using CalleRo.PCL.Banco.Repositorios;
using CalleRo.PCL.Banco.Repositorios.SELSAVIOQuerys;
using CalleRo.PCL.Banco.Repositorios.Quantitativo;
using CalleRo.PCL.Banco.Repositorios.Resultados;
using CalleRo.PCL.Langs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalleRo.PCL.Auxiliar
{
	public static class UnidadeAuxiliar
	{
		#region PROPRIEDADES

		static List<Unidade> TodasUnidades_;

		/// <summary>
		/// Setting the list to null makes the next read reload it from UnidadeRepository.Get().
		/// </summary>
		public static List<Unidade> TodasUnidades
		{
			get
			{
				if (TodasUnidades_ == null)
				{
					TodasUnidades = UnidadeRepository.Get();
				}

				return TodasUnidades_;
			}

			set
			{
				TodasUnidades_ = value;
			}
		}

		#endregion

		#region MÉTODOS ESTÁTICOS

		/// <summary>
		/// Tipo 1 units return only themselves. Any other unit returns its children depth-first,
		/// each followed by its own descendants, with _Hierarquia filled in where it is empty. Any
		/// exception, including one from a null unit, yields an empty list.
		/// </summary>
		public static List<Unidade> RetornarUnidadesFilhas(Unidade Unidade)
		{
			try
			{
				if (Unidade != null && Unidade.Tipo == 1)
				{
					var Unidades = new List<Unidade>();

					//Retornar a hierarquia
					Unidade._Hierarquia = string.IsNullOrEmpty(Unidade._Hierarquia) ? RetornarHierarquia(Unidade) : Unidade._Hierarquia;
					Unidades.Add(Unidade);

					return Unidades;
				}
				else
				{
					var Super = TodasUnidades.Where(x => x.Superior == Unidade.OID).ToList();
					var Retorno = new List<Unidade>();

					foreach (var item in Super)
					{
						//Retornar a hierarquia
						item._Hierarquia = string.IsNullOrEmpty(item._Hierarquia) ? RetornarHierarquia(item) : item._Hierarquia;

						Retorno.Add(item);
						if (item.Tipo != 1)
						{
							Retorno.AddRange(RetornarUnidadesFilhas(item));
						}
					}

					return Retorno;
				}
			}
			catch (Exception)
			{
				return new List<Unidade>();
			}
		}

		/// <summary>
		/// Adds a zero-count placeholder dated now for each risk class that has no result, and
		/// attaches the class and unit to existing results. It then drops classes without a
		/// description and sorts by class.
		/// </summary>
		public static List<ResultadoMapeamentoUnidade> RetornarUnidadeResultadoMapeamento(Unidade Unidade)
		{
			try
			{
				var Resultados = new List<ResultadoMapeamentoUnidade>();
				var Riscos = ClassesRiscoRepository.Get();
				var _R = ResultadoMapeamentoRepository.RetornarResultadoComUnidade(Unidade);

				Resultados.AddRange(_R);

				//Lançar todas as unidades vazias
				foreach (var Risco in Riscos)
				{
					var U = _R != null && _R.Count() > 0 ? _R.Where(x => x.Classe == Risco.OID).FirstOrDefault() : null;

					if (U == null)
					{
						Resultados.Add(new ResultadoMapeamentoUnidade
						{
							ClasseRisco = Risco,
							Unidade = Unidade.OID,
							Tipo = Unidade.Tipo,
							MesAno = DateTime.Now,
							Qtde = 0,
							Classe = Risco.OID,
							_Unidade = Unidade
						});
					}
					else
					{
						U.ClasseRisco = Risco;
						U._Unidade = Unidade;
					}
				}

				return Resultados.Where(X => X.ClasseRisco.Descricao != null && X.ClasseRisco.Descricao != "").OrderBy(x => x.Classe).ToList();
			}
			catch (Exception A)
			{
				throw A;
			}
		}

		/// <summary>
		/// Builds the ancestor path, leaving out the unit itself and stopping at a level-1 or Tipo
		/// 1 ancestor. Example: D (level 3) under C (level 2) under B (level 1) gives "B &gt; C".
		/// </summary>
		public static string RetornarHierarquia(this Unidade Unidade)
		{
			try
			{
				// Reloads the list with GetAll when it is empty.
				if (TodasUnidades == null || TodasUnidades.Count() <= 0)
				{
					TodasUnidades = UnidadeRepository.GetAll();
				}

				Unidade _Unidade = null;
				string Hierarquis = "";

				if (Unidade.Nivel != 1)
				{
					_Unidade = TodasUnidades.Where(x => x.OID == Unidade.Superior && x.Tipo != 1).FirstOrDefault();
				}

				if (_Unidade != null)
				{
					Hierarquis = _Unidade.Descricao;

					if (_Unidade.Nivel != 1)
					{
						Hierarquis = RetornarHierarquia(_Unidade) + " > " + _Unidade.Descricao;
					}
				}

				return Hierarquis;
			}
			catch (Exception X)
			{
				throw X;
			}
		}

		#endregion
	}
}
