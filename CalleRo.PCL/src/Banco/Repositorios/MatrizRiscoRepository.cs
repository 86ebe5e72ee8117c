/*
 * Keeps the local SQLite table of MatrizRisco rows in step with a list received during sync, and
 * offers simple reads by type, by type and method, or by OID. InserirOuAtualizarSinc is the sync
 * entry point: it reads the whole table through Get, then routes each incoming row to InsertAll,
 * Insert, AtualizarPorID or DeletarPorID. Every method uses the one static connection taken from
 * ConexaoSQLite. Most write helpers rethrow failures as a plain Exception whose message names the
 * method and class, separated by <br/>, followed by the original message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite.Net;
using CalleRo.Domain.Entidades;

namespace CalleRo.PCL.Banco.Repositorios
{
    public static class MatrizRiscoRepository
    {
        #region Atributos
        /// <summary>
        /// Read from ConexaoSQLite.db once, when the class is first used, so it holds whatever
        /// connection existed at that moment.
        /// </summary>
        private static SQLiteConnection db = ConexaoSQLite.db;
        #endregion

        #region Métodos
        #region Read

        public static List<MatrizRisco> RetornarMatrizPorTipo(int Tipo)
        {
            return db.Table<MatrizRisco>().Where(x => x.Tipo == Tipo).ToList();

        }

        public static List<MatrizRisco> RetornarMatrizTipoMetodo(int Tipo, int Metodo)
        {
            return db.Table<MatrizRisco>().Where(x => x.Tipo == Tipo && x.Metodo == Metodo).ToList();

        }

        public static MatrizRisco RetornarMatrizPorID(int OID)
        {
            // Returns null when no row has that OID.
            return db.Table<MatrizRisco>().Where(x => x.OID == OID).FirstOrDefault();

        }


        /// <summary>
        /// Rows are routed by Acao: "IU" rows are inserted or updated, "D" rows are deleted, and
        /// rows with any other Acao value are ignored. A null list does nothing.
        /// </summary>
        public static void InserirOuAtualizarSinc(List<MatrizRisco> Lista)
        {
            try
            {
                if (Lista == null) return;
                List<MatrizRisco> ListaIU = Lista.Where(x => x.Acao == "IU").ToList();
                List<MatrizRisco> ListaD = Lista.Where(x => x.Acao == "D").ToList();
                List<MatrizRisco> Privilegios = Get();
                // With an empty local table, every IU row is inserted in one transactional batch
                // with no date checks, and the D list is not processed in this branch.
                if (Privilegios == null || Privilegios.Count() <= 0)
                {
                    InsertAll(ListaIU);

                }
                else
                {
                    foreach (MatrizRisco Obj in ListaIU)
                    {
                        MatrizRisco Matriz = Privilegios.Where(x => x.OID == Obj.OID).FirstOrDefault();

                        // Both dates are formatted with the current culture's general "G" pattern
                        // and parsed back, which drops fractions of a second before conversion to
                        // UTC. For example, a local 10:00:05 and an incoming 10:00:05.700 both
                        // become 10:00:05, compare equal, and the incoming row is applied.
                        var ObjData = DateTime.Parse(Obj.SYNC_DATE.ToString("G")).ToUniversalTime();
                        var ObjMatriz = new DateTime();
                        if (Matriz != null)
                            ObjMatriz = DateTime.Parse(Matriz.SYNC_DATE.ToString("G")).ToUniversalTime();

                        // The row is updated when the local copy is not newer than the incoming
                        // one and inserted when no local row has this OID. A local row with a
                        // later SYNC_DATE is left untouched.
                        if (Matriz != null && ObjMatriz <= ObjData)
                            AtualizarPorID(Obj);
                        else if (Matriz == null)
                            Insert(Obj);
                    }

                    DeletarPorID(ListaD);
                }
            }
            catch (Exception e)
            {
                // Only the inner exception's message is carried over, not its type or stack trace.
                throw new Exception("Método: InserirOuAtualizarSinc <br/> Classe: MatrizRiscoRepository <br/> " + e.Message);
            }
        }

        public static void AtualizarPorID(MatrizRisco Obj)
        {
            try
            {
                if (Obj == null) return;
                // Writes every listed column from Obj to the row whose OID matches. If no row
                // matches, nothing changes, and the affected-row count returned by Execute is
                // discarded.
                db.Execute("Update MatrizRisco set Descricao_enUS = ?, Descricao_ptBR = ?, Descricao_esES = ?, Descricao_itIT = ?, Descricao_skSK = ?, Descricao_ruRU = ?, Descricao_zhHans = ?, Criterio_enUS = ?, Criterio_ptBR = ?, Criterio_esES = ?, Criterio_itIT = ?, Criterio_skSK = ?, Criterio_ruRU = ?, Criterio_zhHans = ?, SYNC_DATE = ?, Tipo = ?, Acao = ?, Inicio = ?, Fim = ?, Peso = ?, CorFundo = ?, CorTexto = ?, MatrizAceitavel = ?, Metodo = ? where OID = ?",
                  Obj.Descricao_enUS,
                  Obj.Descricao_ptBR,
                  Obj.Descricao_esES,
                  Obj.Descricao_itIT,
                  Obj.Descricao_skSK,
                  Obj.Descricao_ruRU,
                  Obj.Descricao_zhHans,
                  Obj.Criterio_enUS,
                  Obj.Criterio_ptBR,
                  Obj.Criterio_esES,
                  Obj.Criterio_itIT,
                  Obj.Criterio_skSK,
                  Obj.Criterio_ruRU,
                  Obj.Criterio_zhHans,
                  Obj.SYNC_DATE,
                  Obj.Tipo,
                  Obj.Acao,
                  Obj.Inicio,
                  Obj.Fim,
                  Obj.Peso,
                  Obj.CorFundo,
                  Obj.CorTexto,
                  Obj.MatrizAceitavel,
                  Obj.Metodo,
                  Obj.OID
                  );
            }
            catch (Exception e)
            {
                throw new Exception("Método: AtualizarPorID <br/> Classe: MatrizRiscoRepository <br/> " + e.Message);

            }
        }

        public static void DeletarPorID(List<MatrizRisco> Lista)
        {
            try
            {
                if (Lista == null) return;
                // Runs one DELETE per item, keyed only by OID; the item's other fields are not
                // read.
                foreach (MatrizRisco Obj in Lista)
                    db.Execute("Delete from MatrizRisco where OID = ?", Obj.OID);
            }
            catch (Exception e)
            {
                throw new Exception("Método: DeletarPorID <br/> Classe: MatrizRiscoRepository <br/> " + e.Message);
            }
        }

        public static int UpdateAll(List<MatrizRisco> list)
        {
            try
            {
                // Null or empty input returns 0 without touching the database. Otherwise the true
                // argument runs the whole batch in one transaction, and the count comes from
                // SQLite.Net.
                if (list == null || list.Count == 0)
                    return 0;
                return db.UpdateAll(list, true);
            }
            catch (Exception e)
            {
                throw new Exception("Método: UpdateAll <br/> Classe: Repository <br/> " + e.Message);
            }
        }

        public static int InsertAll(List<MatrizRisco> list)
        {
            try
            {
                // Uses the same guard and single transaction as UpdateAll, here for inserts.
                if (list == null || list.Count == 0)
                    return 0;
                return db.InsertAll(list, true);
            }
            catch (Exception e)
            {
                throw new Exception("Método: InsertAll <br/> Classe: Repository <br/> " + e.Message);
            }

        }
        public static List<MatrizRisco> Get()
        {
            return db.Table<MatrizRisco>().ToList();
        }
        #endregion
        #region Create

        public static int Insert(MatrizRisco entity)
        {
            return db.Insert(entity);
        }
        #endregion
        #endregion
    }

}
