/*
 * Stores TarefaCaracterizacao rows in the local SQLite database and merges sync batches into them.
 * InserOuAlterarDados is the main path: it deletes stored rows that share an OID or MobileID with
 * the batch, reinserts every entry not flagged "D", and marks them as not new, with the order of
 * these steps differing between iOS and Android. Rows are matched either by server OID or by
 * MobileID. The NovoRegistro flag separates rows that GetNovosRegistros returns from synced ones.
 * The batch helpers build one "?" placeholder per value so each id is bound as a parameter.
 */
using SQLite.Net;
using CalleRo.Domain.Entidades;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace CalleRo.PCL.Banco.Repositorios
{
    public static class TarefaCaracterizacaoRepository
    {
        /// <summary>
        /// Captured once from ConexaoSQLite.db when the class is first used.
        /// </summary>
        static SQLiteConnection db = ConexaoSQLite.db;
        public static TarefaCaracterizacao GetById(int id)
        {
            // A row counts as live when GCRecord is null or empty; both lookups skip all other
            // rows.
            return db.Table<TarefaCaracterizacao>().Where(a => (a.GCRecord == "" || a.GCRecord == null) && a.OID == id).FirstOrDefault();
        }
        public static TarefaCaracterizacao GetByMobileId(string id)
        {
            // An empty id never matches, because rows without a MobileID are excluded.
            return db.Table<TarefaCaracterizacao>().Where(a => (a.GCRecord == "" || a.GCRecord == null) && !string.IsNullOrEmpty(a.MobileID) && a.MobileID == id).FirstOrDefault();
        }
        public static List<TarefaCaracterizacao> GetList()
        {
            return db.Table<TarefaCaracterizacao>().ToList();
        }
        public static List<TarefaCaracterizacao> GetNovosRegistros()
        {
            return db.Table<TarefaCaracterizacao>().Where(x => x.NovoRegistro == true).ToList();
        }
        public static List<TarefaCaracterizacao> GetAllExistentes()
        {
            // Rows with OID 0 are left out.
            return db.Table<TarefaCaracterizacao>().Where(x => x.OID != 0).ToList();
        }
        public static bool InserirTarefa(TarefaCaracterizacao T)
        {
            // GetList also returns rows with a non-empty GCRecord, so those rows can block an
            // insert too.
            var ListaDados = GetList();
            // A duplicate is any stored row that shares a non-empty description in any of the
            // seven languages. For example, a task whose Descricao_ptBR equals an existing row's
            // is rejected even if every other text differs. Empty descriptions on T never count as
            // a match.
            var Resultado = ListaDados != null && ListaDados.Count > 0 ? ListaDados.Where(x => (!string.IsNullOrEmpty(T.Descricao_enUS) && x.Descricao_enUS == T.Descricao_enUS) || (!string.IsNullOrEmpty(T.Descricao_ptBR) && x.Descricao_ptBR == T.Descricao_ptBR) || (!string.IsNullOrEmpty(T.Descricao_esES) && x.Descricao_esES == T.Descricao_esES) || (!string.IsNullOrEmpty(T.Descricao_itIT) && x.Descricao_itIT == T.Descricao_itIT) || (!string.IsNullOrEmpty(T.Descricao_ruRU) && x.Descricao_ruRU == T.Descricao_ruRU) || (!string.IsNullOrEmpty(T.Descricao_skSK) && x.Descricao_skSK == T.Descricao_skSK) || (!string.IsNullOrEmpty(T.Descricao_zhHans) && x.Descricao_zhHans == T.Descricao_zhHans)).ToList() : null;
            if (Resultado == null || Resultado.Count == 0)
            {
                Insert(T);
                return true;
            }
            // False means nothing was written.
            return false;
        }
        public static void InserOuAlterarDados(List<TarefaCaracterizacao> ListaTarefa)
        {
            try
            {
                if(ListaTarefa != null && ListaTarefa.Count() > 0)
                {
                    // Entries flagged "D" are kept out of the insert list. Their stored rows are
                    // still deleted below by OID or MobileID, so they disappear.
                    var rem = ListaTarefa.Where(x => x.Acao != "D").ToList();
                    // With an empty table there is nothing to replace, so the batch goes straight
                    // in and each entry keeps its own NovoRegistro value. With a non-empty table
                    // on a platform other than iOS or Android, nothing is written.
                    if(db.Table<TarefaCaracterizacao>().FirstOrDefault() == null)
                    {
                        // quantidade existente == null
                        InsertAll(rem);
                    }
                    else if (Device.RuntimePlatform == Device.iOS)
                    {
                        // quantidade existente > 0
                        var OIDMAISDE0 = ListaTarefa.Where(X => X.OID > 0).Select(Y => Y.OID).ToList();
                        var MobileID = ListaTarefa.Where(X => !string.IsNullOrEmpty(X.MobileID)).Select(Y => Y.MobileID).ToList();

                        // Deleting before inserting acts as an upsert: every stored row with an
                        // OID or MobileID from the batch is removed first, so InsertAll does not
                        // leave two copies.
                        DeletarComOID(OIDMAISDE0);
                        DeletarComMobile(MobileID);
                        InsertAll(rem);


                        // Runs after the insert, so the freshly inserted rows are the ones set to
                        // NovoRegistro 0.
                        AlterarStatusRegistroOID(OIDMAISDE0);
                        AlterarStatusRegistroMobile(MobileID);
                    }
                    else if (Device.RuntimePlatform == Device.Android)
                    {
                        var count = 0;
                        List<List<TarefaCaracterizacao>> ListaDividida = new List<List<TarefaCaracterizacao>>();

                        //dividir objetos para delete em listas de 988
                        int Sobra = ListaTarefa.Count;
                        // Splits the batch into chunks of at most 988. For example, 2000 entries
                        // become chunks of 988, 988 and 24. RemoveRange empties ListaTarefa as it
                        // goes, so the caller's list is empty afterwards. rem was built earlier
                        // and still holds the entries to insert.
                        for (int i = 0; i < Sobra; i++)
                        {
                            if (ListaTarefa.Count <= 0)
                                break;
                            var datalist = ListaTarefa.Take(988).ToList();
                            ListaDividida.Add(datalist);
                            ListaTarefa.RemoveRange(0, datalist.Count);
                        }

                        // For each chunk, its OIDs are deleted in one statement and its MobileIDs
                        // in another.
                        for (int i = 0; i < ListaDividida.Count; i++)
                        {
                            var OIDMAISDE0 = ListaDividida[i].Where(X => X.OID > 0).Select(Y => Y.OID).ToList();
                            var MobileID = ListaDividida[i].Where(X => !string.IsNullOrEmpty(X.MobileID)).Select(Y => Y.MobileID).ToList();
                            
                            count += DeletarComOID(OIDMAISDE0);
                            count += DeletarComMobile(MobileID);
                        }

                        //atualizar lista para novo registro = false
                        rem.ForEach(x =>
                        {
                            // Android clears NovoRegistro before inserting, while iOS updates it
                            // afterwards; both leave the inserted rows marked as not new.
                            x.NovoRegistro = false;
                        });

                        InsertAll(rem);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is kept. This also wraps failures from the helpers, whose
                // messages already carry their own prefix.
                throw new Exception("Método: InserOuAlterarDados <br/> Classe: TarefaCaracterizacaoRepository <br/> " + ex.Message);
            }
        }
        public static void AlterarComMobile(TarefaCaracterizacao T)
        {
            try
            {
                if (T == null)
                    return;
                // Matched by MobileID, so a row created on the device receives its server OID.
                // NovoRegistro is always written as false. Exceptions are caught and discarded, so
                // the caller cannot tell whether a row changed.
                db.Execute(@"Update TarefaCaracterizacao set
                            Descricao_ptBR = ?,
                            Descricao_enUS = ?,
                            Descricao_esES = ?,
                            Descricao_itIT = ?,
                            Descricao_zhHans = ?,
                            Descricao_skSK = ?,
                            Descricao_ruRU = ?,
                            GCRecord = ?,
                            SYNC_DATE = ?,
                            NovoRegistro = ?,
                            OID = ?
                            where MobileID = ?",
                    T.Descricao_ptBR,
                    T.Descricao_enUS,
                    T.Descricao_esES,
                    T.Descricao_itIT,
                    T.Descricao_zhHans,
                    T.Descricao_skSK,
                    T.Descricao_ruRU,
                    T.GCRecord,
                    T.SYNC_DATE,
                    false,
                    T.OID,
                    T.MobileID);
            }
            catch (Exception)
            {
            }
        }
        public static void AlterarTodosComOID(TarefaCaracterizacao T)
        {
            try
            {
                if (T == null)
                    return;
                // Updates every row with T's OID and leaves MobileID as it is; exceptions are
                // discarded.
                db.Execute(@"Update TarefaCaracterizacao set
                            Descricao_ptBR = ?,
                            Descricao_enUS = ?,
                            Descricao_esES = ?,
                            Descricao_itIT = ?,
                            Descricao_zhHans = ?,
                            Descricao_skSK = ?,
                            Descricao_ruRU = ?,
                            GCRecord = ?,
                            SYNC_DATE = ?,
                            NovoRegistro = ?
                            where OID = ?",
                    T.Descricao_ptBR,
                    T.Descricao_enUS,
                    T.Descricao_esES,
                    T.Descricao_itIT,
                    T.Descricao_zhHans,
                    T.Descricao_skSK,
                    T.Descricao_ruRU,
                    T.GCRecord,
                    T.SYNC_DATE,
                    false,
                    T.OID);
            }
            catch (Exception)
            {
            }
        }
        public static void AlterarComOID(TarefaCaracterizacao T)
        {
            try
            {
                if (T == null)
                    return;
                // Runs the same statement as AlterarTodosComOID.
                db.Execute(@"Update TarefaCaracterizacao set
                            Descricao_ptBR = ?,
                            Descricao_enUS = ?,
                            Descricao_esES = ?,
                            Descricao_itIT = ?,
                            Descricao_zhHans = ?,
                            Descricao_skSK = ?,
                            Descricao_ruRU = ?,
                            GCRecord = ?,
                            SYNC_DATE = ?,
                            NovoRegistro = ?
                            where OID = ?",
                    T.Descricao_ptBR,
                    T.Descricao_enUS,
                    T.Descricao_esES,
                    T.Descricao_itIT,
                    T.Descricao_zhHans,
                    T.Descricao_skSK,
                    T.Descricao_ruRU,
                    T.GCRecord,
                    T.SYNC_DATE,
                    false,
                    T.OID);
            }
            catch (Exception)
            {
            }
        }
        public static void AlterarStatusRegistroOID(List<int> OIDS)
        {
            try
            {
                if (OIDS == null || OIDS.Count <= 0)
                    return;
                // Builds one placeholder per id; for example, three ids give "?,?,?".
                string usersString = string.Join(",", OIDS.Select(x => "?").ToList());

                // Each OID is bound as its string form.
                db.Execute("update TarefaCaracterizacao set NovoRegistro = 0 where OID in (" + usersString + ")", OIDS.Select(x => x.ToString()).ToArray());
            }
            catch (Exception Ex)
            {
                throw new Exception("Método: AlterarStatusRegistroOID <br/> Classe: TarefaCaracterizacaoRepository <br/> " + Ex.Message);
            }
        }
        public static void AlterarStatusRegistroMobile(List<string> OIDS)
        {
            try
            {
                if (OIDS == null || OIDS.Count <= 0)
                    return;
                string usersString = string.Join(",", OIDS.Select(x => "?").ToList());

                db.Execute("update TarefaCaracterizacao set NovoRegistro = 0 where MobileID in (" + usersString + ")", OIDS.ToArray());
            }
            catch (Exception Ex)
            {
                throw new Exception("Método: AlterarStatusRegistroMobile <br/> Classe: TarefaCaracterizacaoRepository <br/> " + Ex.Message);
            }
        }
        public static int DeleteAll()
        {
            return db.Execute("DELETE FROM " + "TarefaCaracterizacao");
        }
        public static void DeletarComOID(List<TarefaCaracterizacao> ListaParaDeletar)
        {
            try
            {
                // Deletes one row per statement. A failure ends the loop and is discarded, and
                // rows deleted before it stay deleted.
                foreach (var TarefaCaracterizacao in ListaParaDeletar)
                {
                    db.Execute("delete from TarefaCaracterizacao where OID = ?", TarefaCaracterizacao.OID);
                }
            }
            catch (Exception)
            {
            }
        }
        public static int DeletarComOID(List<int> OIDS)
        {
            try
            {
                if (OIDS == null || OIDS.Count <= 0)
                    return 0;
                string usersString = string.Join(",", OIDS.Select(x => "?").ToList());

                // Returns the number of rows deleted, or 0 for a null or empty list.
                return db.Execute("Delete from TarefaCaracterizacao where OID in (" + usersString + ")", OIDS.Select(x => x.ToString()).ToArray());
            }
            catch (Exception e)
            {
                throw new Exception("Método: DeletarComOID <br/> Classe: TarefaCaracterizacaoRepository <br/> " + e.Message);
            }
        }
        public static int DeletarComMobile(List<string> OIDS)
        {
            try
            {
                if (OIDS == null || OIDS.Count <= 0)
                    return 0;
                string usersString = string.Join(",", OIDS.Select(x => "?").ToList());

                return db.Execute("Delete from TarefaCaracterizacao where MobileID in (" + usersString + ")", OIDS.ToArray());
            }
            catch (Exception e)
            {
                throw new Exception("Método: DeletarComMobile <br/> Classe: TarefaCaracterizacaoRepository <br/> " + e.Message);
            }
        }
        public static int Insert(TarefaCaracterizacao entity)
        {
            // The count returned by db.Insert is cast to int.
            return (int)db.Insert(entity);
        }
        public static int InsertAll(List<TarefaCaracterizacao> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                {
                    return 0;
                }
                // The true argument runs the whole batch in one transaction.
                return db.InsertAll(list, true);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: InsertAll <br/> Classe: Repository <br/> " + ex.Message);
            }
        }
        public static List<TarefaCaracterizacao> Get()
        {
            // Same result as GetList, including rows with a non-empty GCRecord.
            return db.Table<TarefaCaracterizacao>().ToList();
        }
    }
}
