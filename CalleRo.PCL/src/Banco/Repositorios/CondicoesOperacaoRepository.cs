/*
 * Synchronises the local CondicoesOperacao table with records from the server and lists its live
 * rows. The sync deletes the local rows named by "D" records, reads the table once, and then
 * decides per record: insert a new OID, overwrite a stored row whose stamp is the same or older,
 * or keep the stored row. The inserts run before the updates, both through wrappers that skip
 * empty lists. Everything goes through the shared db connection.
 */
using CalleRo.Domain.Entidades;
using SQLite.Net;
using System;
using System.Collections.Generic;
using System.Linq;


namespace CalleRo.PCL.Banco.Repositorios
{
    public static class CondicoesOperacaoRepository
    {
        /// <summary>
        /// Connection taken from ConexaoSQLite.db the first time the class is used.
        /// </summary>
        static SQLiteConnection db = ConexaoSQLite.db;
        public static int DeleteAll()
        {
            // Returns the number of rows deleted, hidden rows included.
            return db.Execute("DELETE FROM CondicoesOperacao");
        }

        public static List<CondicoesOperacao> Get()
        {
            // Rows whose GCRecord is not 0 are left out.
            List<CondicoesOperacao> a = db.Table<CondicoesOperacao>().Where(x => x.GCRecord == 0).ToList();
            return a;
        }

        /// <summary>
        /// Upserts server records by OID, accepting the server copy when its timestamp is not older
        /// than the local one. "D" records delete the local row with their OID.
        /// </summary>
        public static void InserirOuAtualizarSinc(List<CondicoesOperacao> Lista)
        {
            try
            {
                //Verificar se veio registros
                if (Lista == null || Lista.Count() <= 0)
                    return;

                // A null or any non-"D" Acao sends the record to the insert-or-update pass.
                List<CondicoesOperacao> ListaInserir = Lista.Where(x => x.Acao != "D").ToList();
                List<CondicoesOperacao> ListaRemover = Lista.Where(x => x.Acao == "D").ToList();
                // Deleted one statement at a time, before the read below, so later matching cannot
                // find these rows.
                foreach (var Obj in ListaRemover)
                    db.Execute("DELETE FROM CondicoesOperacao WHERE OID = ?", Obj.OID);

                // Unfiltered read, so rows with a nonzero GCRecord still count as existing and are
                // updated, not inserted again.
                List<CondicoesOperacao> ListaRecuperada = db.Table<CondicoesOperacao>().ToList();
                List<CondicoesOperacao> Inserir = new List<CondicoesOperacao>();
                List<CondicoesOperacao> Atulizar = new List<CondicoesOperacao>();
                // Local table empty: all non-"D" records are inserted and no SYNC_DATE is parsed.
                if (ListaRecuperada == null || ListaRecuperada.Count() <= 0)
                {
                    //Salva nova lista
                    InsertAll(ListaInserir);
                    return;
                }

                //Verificar se esse registro já existe
                foreach (CondicoesOperacao Obj in ListaInserir)
                {
                    // The OID > 0 guard means incoming OIDs of 0 or less are always inserted as
                    // new rows.
                    CondicoesOperacao registro = ListaRecuperada.Where(x => x.OID == Obj.OID && x.OID > 0).FirstOrDefault();
                    // The round trip through "G" drops milliseconds, so a local 14:02:11.640 and a
                    // server 14:02:11.020 become equal and the server copy is taken. A local row
                    // without SYNC_DATE gives a null DFone.
                    DateTime? DFone = registro?.SYNC_DATE != null ? DateTime.Parse(DateTime.Parse(registro?.SYNC_DATE ?? DateTime.Now.ToString()).ToString("G")).ToUniversalTime() : (DateTime?)null;
                    DateTime DMobile = DateTime.Parse(DateTime.Parse(Obj.SYNC_DATE).ToString("G")).ToUniversalTime();


                    // Null DFone makes this test false, so a matched row without a local stamp is
                    // left untouched; a newer local stamp also keeps the local row.
                    if (registro != null && DFone <= DMobile)
                    {
                        // The stored row's ID is carried over so the update lands on that row.
                        Obj.ID = registro.ID;
                        Atulizar.Add(Obj);
                    }
                    else if (registro == null)
                    {
                        //Inserir
                        Inserir.Add(Obj);
                    }

                }

                //Inserir novos registros
                InsertAll(Inserir);

                //Alterar registros
                UpdateAll(Atulizar);
            }
            catch (Exception ex)
            {
                // Only ex.Message reaches the new exception.
                throw new Exception("Método: InserirOuAtualizarSinc <br/> Classe: CondicoesOperacaoRepository <br/> " + ex.Message);
            }

        }

        public static int UpdateAll(List<CondicoesOperacao> list)
        {
            try
            {
                // Null or empty list returns 0 with no database call.
                if (list == null || list.Count == 0)
                    return 0;

                return db.UpdateAll(list);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: UpdateAll <br/> Classe: Repository <br/> " + ex.Message);
            }

        }

        public static int InsertAll(List<CondicoesOperacao> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                    return 0;

                return db.InsertAll(list);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: InsertAll <br/> Classe: Repository <br/> " + ex.Message);
            }

        }

    }
}
