/*
 * Manages the local SQLite table of TemposExposicao: it clears the table, lists rows for display,
 * looks rows up by OID or description, and merges server batches. Get depends on the logged-in
 * user's Variaveis setting, which it loads through VariaveisRepository when it is still null. The
 * display and lookup methods skip rows with a non-zero GCRecord, while GetAll and the merge see
 * every row. InserirOuAtualizarSinc deletes rows flagged "D", compares the others against GetAll
 * by OID and SYNC_DATE, and then hands them to InsertAll and UpdateAll.
 */
using CalleRo.Domain.Entidades;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalleRo.PCL.Banco.Repositorios
{
    public static class TemposExposicaoRepository
    {
        /// <summary>
        /// Copied once from ConexaoSQLite.db when the class initializes; all methods share it.
        /// </summary>
        static SQLite.Net.SQLiteConnection db = ConexaoSQLite.db;

        public static int DeleteAll()
        {
            var Deleted = db.Execute("DELETE FROM TemposExposicao");
            return Deleted;
        }
        /// <summary>
        /// Unfiltered, unlike Get, GetByOID and GetByDescricao; it is the source of existing rows
        /// for the merge.
        /// </summary>
        public static List<TemposExposicao> GetAll()
        {
            var query = db.Table<TemposExposicao>().ToList();
            return query;
        }
        /// <summary>
        /// App.UsuarioLogado and its Config must be set before this is called, since both are
        /// dereferenced without checks.
        /// </summary>
        public static List<TemposExposicao> Get()
        {
            // Loads the variables on first need and keeps them on the user's Config for later
            // calls.
            if (App.UsuarioLogado.Config.Variaveis == null)
                App.UsuarioLogado.Config.Variaveis = VariaveisRepository.Get();
            // When ExposicaoTela is true, rows come back in the order the table returns them;
            // otherwise they are sorted by Descricao in memory after loading.
            if (App.UsuarioLogado.Config.Variaveis.ExposicaoTela)
                return db.Table<TemposExposicao>().Where(a => a.GCRecord == 0).ToList();
            else
                return db.Table<TemposExposicao>().Where(a => a.GCRecord == 0).ToList().OrderBy(x => x.Descricao).ToList();
        }

        /// <summary>
        /// Returns null if the OID is absent or its row has a non-zero GCRecord.
        /// </summary>
        public static TemposExposicao GetByOID(int OID)
        {
            var Query = db.Table<TemposExposicao>().Where(a => a.GCRecord == 0 && a.OID == OID).FirstOrDefault();
            return Query;
        }

        /// <summary>
        /// An exact, case-sensitive string comparison; when several active rows share a
        /// description, the first returned wins.
        /// </summary>
        public static TemposExposicao GetByDescricao(string descricao)
        {
            var Query = db.Table<TemposExposicao>().Where(a => a.GCRecord == 0 && a.Descricao == descricao).FirstOrDefault();
            return Query;
        }

        public static void InserirOuAtualizarSinc(List<TemposExposicao> Lista)
        {
            try
            {
                if (Lista == null || Lista.Count() <= 0)
                    return;

                // Rows marked "D" are not merged; their local copies are deleted by OID.
                List<TemposExposicao> ListaNovos = Lista.Where(x => x.Acao != "D").ToList();
                foreach (var Obj in Lista.Where(x => x.Acao == "D"))
                    db.Execute("DELETE FROM TemposExposicao WHERE OID = ?", Obj.OID);
                // Loaded after the "D" deletes, so those rows are no longer present to match.
                List<TemposExposicao> Existentes = TemposExposicaoRepository.GetAll();

                List<TemposExposicao> Insert = new List<TemposExposicao>();
                List<TemposExposicao> Update = new List<TemposExposicao>();
                // An empty table takes every non-"D" row as an insert, skipping the OID and date
                // checks.
                if (Existentes == null || Existentes.Count() <= 0)
                {
                    TemposExposicaoRepository.InsertAll(ListaNovos);
                }
                else
                {
                    foreach (var Obj in ListaNovos)
                    {
                        // An OID of 0 or below cannot match and always leads to an insert.
                        TemposExposicao Db = Existentes.Where(x => x.OID == Obj.OID && x.OID > 0).FirstOrDefault();

                        // Dates are normalized by parsing, formatting as "G", reparsing and
                        // converting to UTC, so only what "G" keeps is compared.
                        DateTime DateTimeBanco = Db == null ? new DateTime() : DateTime.Parse(DateTime.Parse(Db.SYNC_DATE).ToString("G")).ToUniversalTime();
                        DateTime DateTimeBack = DateTime.Parse(DateTime.Parse(Obj.SYNC_DATE).ToString("G")).ToUniversalTime();
                        // Example: stored 10:00:00 with incoming 10:00:00 updates; incoming
                        // 09:00:00 is ignored because the stored row is newer.
                        if (Db != null && (DateTimeBanco <= DateTimeBack))
                        {
                            // The stored row's ID is moved onto the incoming object so UpdateAll
                            // targets that row.
                            Obj.ID = Db.ID;
                            Update.Add(Obj);
                        }
                        else if (Db == null)
                        {
                            Insert.Add(Obj);
                        }
                    }

                    TemposExposicaoRepository.InsertAll(Insert);
                    TemposExposicaoRepository.UpdateAll(Update);
                }
            }
            catch (Exception ex)
            {
                // Wraps only the message, so callers lose the original exception type and stack.
                throw new Exception("Método: InserirOuAtualizarSinc <br/> Classe: TempoExposicaoRepo <br/> " + ex.Message);
            }
        }

        /// <summary>
        /// Null or empty input returns 0 with no database call.
        /// </summary>
        public static int InsertAll(List<TemposExposicao> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                    return 0;
                else
                {
                    var Linhas = db.InsertAll(list);
                    return Linhas;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Método: InsertAll <br/> Classe: Repository <br/> " + ex.Message);
            }
        }

        /// <summary>
        /// Null or empty input returns 0; otherwise the row count from db.UpdateAll.
        /// </summary>
        public static int UpdateAll(List<TemposExposicao> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                    return 0;
                else
                {
                    var Linhas = db.UpdateAll(list);
                    return Linhas;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Método: UpdateAll <br/> Classe: Repository <br/> " + ex.Message);
            }
        }
    }
}
