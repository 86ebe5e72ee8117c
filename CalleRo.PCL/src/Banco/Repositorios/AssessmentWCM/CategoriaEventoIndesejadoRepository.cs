/*
 * Keeps the local SQLite table of CategoriaEventoIndesejado rows in step with a batch received
 * during sync. InserirOuAtualizarSinc splits the batch by its Acao flag and reads the whole local
 * table once through Get. It then either bulk-inserts into an empty table or updates, inserts and
 * deletes row by row through the other methods. All methods share the one connection held in db,
 * and most wrap failures in a new exception whose message names the method and class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalleRo.Domain.Entidades;
using SQLite.Net;

namespace CalleRo.PCL.Banco.Repositorios.AssessmentWCM
{
    public static class CategoriaEventoIndesejadoRepository
    {
        #region Variaveis
        /// <summary>
        /// Taken from ConexaoSQLite.db when the class is first used; every method here runs on that
        /// same connection.
        /// </summary>
        static SQLiteConnection db = ConexaoSQLite.db;
        #endregion

        public static void InserirOuAtualizarSinc(List<CategoriaEventoIndesejado> Lista)
        {
            try
            {
                if (Lista == null)
                    return;

                // Only rows flagged "IU" are upserted and only rows flagged "D" are deleted; an
                // item with any other Acao value falls into neither list and is ignored.
                List<CategoriaEventoIndesejado> ListaInsertUpdate = Lista.Where(x => x.Acao == "IU").ToList();
                List<CategoriaEventoIndesejado> ListaDelete = Lista.Where(x => x.Acao == "D").ToList();
                List<CategoriaEventoIndesejado> ListaSelect = Get();


                // With no local rows, every "IU" item is bulk-inserted and the delete list is not
                // applied, because DeletarPorID runs only in the else branch.
                if (ListaSelect == null || ListaSelect.Count() <= 0)
                    InsertAll(ListaInsertUpdate);
                else
                {
                    foreach (var C in ListaInsertUpdate)
                    {
                        CategoriaEventoIndesejado ExisteOIDInLista = ListaSelect.Where(x => x.OID == C.OID).FirstOrDefault();

                        // Formatting with "G" and parsing back drops fractional seconds, so both
                        // dates are compared to the whole second. For example, local 10:00:05 and
                        // incoming 10:00:05.700 both become 10:00:05, compare equal, and the row
                        // is updated. Both sides go through the same culture and UTC conversion,
                        // so the order between them is kept.
                        DateTime SYNC_DATE = DateTime.Parse(C.SYNC_DATE.ToString("G"));
                        SYNC_DATE = SYNC_DATE.ToUniversalTime();
                        DateTime SYNC_DATE_Lista = new DateTime();

                        if (ExisteOIDInLista != null)
                        {
                            SYNC_DATE_Lista = DateTime.Parse(ExisteOIDInLista.SYNC_DATE.ToString("G"));
                            SYNC_DATE_Lista = SYNC_DATE_Lista.ToUniversalTime();
                        }

                        // An existing row is overwritten when its stored date is not later than
                        // the incoming one; a newer local row is left as it is.
                        if (ExisteOIDInLista != null && SYNC_DATE_Lista <= SYNC_DATE)
                            AtualizarPorID(C);
                        else if (ExisteOIDInLista == null)
                            Insert(C);
                    }
                    DeletarPorID(ListaDelete);
                }
            }
            catch (Exception ex)
            {
                // Only ex.Message is carried into the new exception, prefixed with method and
                // class names separated by <br/> markers.
                throw new Exception("Método: InserirOuAtualizarSinc <br/> Classe: CategoriaEventoIndesejadoRepository <br/> " + ex.Message);
            }
        }

        public static void AtualizarPorID(CategoriaEventoIndesejado C)
        {
            try
            {
                if (C == null)
                    return;
                // Arguments bind by position to the ? placeholders, so their order must follow the
                // column list, with OID last for the WHERE clause.
                db.Execute("Update CategoriaEventoIndesejado set Sequencia = ?, Descricao_enUS = ?, Descricao_ptBR = ?, Descricao_esES = ?, Descricao_itIT = ?, Descricao_skSK = ?, Descricao_ruRU = ?, Descricao_zhHans = ?, SELSAVIO = ?, Prediction = ?, Assessment = ?, SYNC_DATE = ?, Acao = ? Where OID = ?",
                C.Sequencia, C.Descricao_enUS, C.Descricao_ptBR, C.Descricao_esES, C.Descricao_itIT, C.Descricao_skSK, C.Descricao_ruRU, C.Descricao_zhHans, C.SELSAVIO, C.Prediction, C.Assessment, C.SYNC_DATE, C.Acao, C.OID);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: AtualizarPorID <br/> Classe: CategoriaEventoIndesejadoRepository <br/> " + ex.Message);
            }
        }

        public static void DeletarPorID(List<CategoriaEventoIndesejado> Lista)
        {
            try
            {
                if (Lista == null)
                    return;
                // Each row is deleted by its own statement, and an OID with no local row changes
                // nothing. If one statement throws, the earlier deletes stay done and the loop
                // stops.
                foreach (var C in Lista)
                    db.Execute("Delete from CategoriaEventoIndesejado Where OID = ?", C.OID);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: DeletarPorID <br/> Classe: CategoriaEventoIndesejadoRepository <br/> " + ex.Message);
            }
        }

        #region Métodos Padrões
        public static int UpdateAll(List<CategoriaEventoIndesejado> list)
        {
            try
            {
                // Null or empty input returns 0 without touching the database; otherwise the count
                // comes from the library call.
                if (list == null || list.Count == 0)
                {
                    return 0;
                }
                return db.UpdateAll(list);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: UpdateAll <br/> Classe: Repository <br/> " + ex.Message);
            }
        }

        public static int InsertAll(List<CategoriaEventoIndesejado> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                {
                    return 0;
                }
                return db.InsertAll(list);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: InsertAll <br/> Classe: Repository <br/> " + ex.Message);
            }
        }

        public static List<CategoriaEventoIndesejado> Get()
        {
            // Loads the whole table into memory; InserirOuAtualizarSinc searches this list once
            // for each incoming item.
            return db.Table<CategoriaEventoIndesejado>().ToList();
        }

        public static int Insert(CategoriaEventoIndesejado entity)
        {
            // Unlike the bulk methods, this has no try block, so a failure propagates without the
            // method-and-class message.
            return db.Insert(entity);
        }
        #endregion
    }
}
