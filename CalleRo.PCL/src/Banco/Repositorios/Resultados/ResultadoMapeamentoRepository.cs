/*
 * Keeps per-unit monthly result rows in ResultadoMapeamentoUnidade and reads them back.
 * InserirNovoCalculo replaces the rows for the current month and later with a new batch. It
 * deletes first and inserts second, with no transaction here, so a failing insert leaves those
 * months empty. The readers either join all stored rows with the child units from
 * UnidadeRepository, or filter by one unit's OID and Tipo from the current month on.
 */
using CalleRo.Domain.Entidades;
using SQLite.Net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalleRo.PCL.Banco.Repositorios.Resultados
{
    public static class ResultadoMapeamentoRepository
    {
        static SQLiteConnection db = ConexaoSQLite.db;

        #region CRUD

        public static void InserirNovoCalculo(List<ResultadoMapeamentoUnidade> Lista)
        {
            try
            {
                // The delete runs even when Lista is null or empty, and InsertAll then adds
                // nothing, so the current month ends up empty.
                DeleterarTudo();
                InsertAll(Lista);

            }
            catch (Exception ex)
            {
                throw new Exception("Método: InserirNovoCalculo <br/> Classe: ResultadoMapeamentoRepo <br/> " + ex.Message);
            }

        }
        public static void DeleterarTudo()
        {
            try
            {
                // This is the first day of the current month at local midnight. For example, on 17
                // March every row dated 1 March or later is removed, and February's rows stay.
                DateTime DataAtual = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 01);
                db.Execute("DELETE FROM ResultadoMapeamentoUnidade where MesAno >= ?", DataAtual);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: DeleterarTudo <br/> Classe: ResultadoMapeamentoRepo <br/> " + ex.Message);
            }
        }
        #endregion

        public static List<ResultadoMapeamentoUnidade> Get()
        {
            return db.Table<ResultadoMapeamentoUnidade>().ToList();
        }

        /// <summary>
        /// Inner-joins the units returned by RetornarPorSuperior(OID) with every stored result on
        /// Unidade, from all months. The new rows copy ClasseRisco, Classe and Qtde, take Tipo from
        /// the unit and do not carry MesAno.
        /// </summary>
        public static List<ResultadoMapeamentoUnidade> RetornarResultadoComUnidade(int OID)
        {
            // Loads the whole table into memory before the join.
            List<ResultadoMapeamentoUnidade> Resultado = ResultadoMapeamentoRepository.Get();

            List<ResultadoMapeamentoUnidade> Lista = UnidadeRepository.RetornarPorSuperior(OID).Join(Resultado,
                                                                   a => a.OID,
                                                                   b => b.Unidade,
                                                                   (a, b) => new ResultadoMapeamentoUnidade { ClasseRisco = b.ClasseRisco, Unidade = a.OID, Tipo = a.Tipo, Classe = b.Classe, Qtde = b.Qtde, _Unidade = a })
                                                                   .ToList();
            return Lista;

        }

        /// <summary>
        /// Keeps only rows whose Unidade and Tipo both equal those of the given unit and that are
        /// dated in the current month or later.
        /// </summary>
        public static List<ResultadoMapeamentoUnidade> RetornarResultadoComUnidade(Unidade Unidade)
        {
            var Data = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 01);

            // Uses greater-than-or-equal, so a row dated exactly the first of the month at
            // midnight is included here, matching the delete above.
            List<ResultadoMapeamentoUnidade> Lista = db.Table<ResultadoMapeamentoUnidade>().Where(X => X.Unidade == Unidade.OID && X.Tipo == Unidade.Tipo && X.MesAno >= Data).ToList();

            return Lista;

        }

        public static List<ResultadoMapeamentoUnidade> RetornarMapeamentosComUnidade(List<Mapeamento> Lista)
        {
            if (Lista == null || Lista.Count <= 0)
                return null;

            IEnumerable<Unidade> Tarefas = UnidadeRepository.GetTarefa().Where(x => x.OID > 0);

            List<string> Controle = Lista.GroupBy(map => map.Unidade, uni => uni.OID, (a, b) => new { UnidadeID = a, MapID = b.ToList() })
                                        .Select(x => x.UnidadeID).ToList();
            return null;
        }

        #region Auxiliar
        //Metodos Auxiliares 

        public static int InsertAll(List<ResultadoMapeamentoUnidade> list)
        {
            try
            {
                // Returns 0 for a null or empty list without calling the library.
                if (list == null || list.Count == 0) { return 0; }

                return db.InsertAll(list);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: InsertAll <br/> Classe: Repository <br/> " + ex.Message);
            }
        }

        #endregion

    }
}
