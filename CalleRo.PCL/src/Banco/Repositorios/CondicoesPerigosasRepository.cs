/*
 * Brings the local CondicoesPerigosa table in line with server records and reads its live rows,
 * either all of them or those for one Energia value. A sync first deletes the local rows named by
 * "D" records, then reads the whole table and sorts each remaining record: a new OID is inserted,
 * a matched OID is overwritten when the server stamp is the same or newer, and otherwise the
 * stored row stays. Inserts are written before updates, through the shared db connection.
 */
using CalleRo.Domain.Entidades;
using SQLite.Net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalleRo.PCL.Banco.Repositorios
{
    public static class CondicoesPerigosasRepository
    {
        /// <summary>
        /// Read from ConexaoSQLite.db once, when the class is first used.
        /// </summary>
        static SQLiteConnection db = ConexaoSQLite.db;
        public static int DeleteAll()
        {
            // The SQL table name is the singular entity name, CondicoesPerigosa. Returns the count
            // of rows removed.
            return db.Execute("DELETE FROM CondicoesPerigosa");
        }

        public static List<CondicoesPerigosa> Get()
        {
            // Only rows with GCRecord 0 are listed.
            List<CondicoesPerigosa> a = db.Table<CondicoesPerigosa>().Where(x => x.GCRecord == 0).ToList();
            return a;
        }

        public static List<CondicoesPerigosa> GetByEnergia(int EnergiaId)
        {
            // Both conditions must hold: a row with the right Energia but a nonzero GCRecord is
            // left out, and no match gives an empty list.
            List<CondicoesPerigosa> a = db.Table<CondicoesPerigosa>().Where(x => x.GCRecord == 0 && x.Energia == EnergiaId).ToList();
            return a;
        }

        /// <summary>
        /// Merges server records into the local table: unknown OIDs are inserted, known OIDs are
        /// overwritten when the server SYNC_DATE is not older than the local one. Records marked
        /// "D" delete the local row with their OID.
        /// </summary>
        public static void InserirOuAtualizarSinc(List<CondicoesPerigosa> Lista)
        {
            try
            {
                //Verificar se veio registros
                if (Lista == null || Lista.Count() <= 0)
                    return;

                // Any Acao except "D", null included, means insert or update.
                List<CondicoesPerigosa> ListaInserir = Lista.Where(x => x.Acao != "D").ToList();
                List<CondicoesPerigosa> ListaRemover = Lista.Where(x => x.Acao == "D").ToList();
                // Runs one DELETE per "D" record before the read below, so those OIDs are already
                // gone when matching starts.
                foreach (var Obj in ListaRemover)
                    db.Execute("DELETE FROM CondicoesPerigosa WHERE OID = ?", Obj.OID);

                // Read with no GCRecord filter, so hidden rows take part in matching.
                List<CondicoesPerigosa> ListaRecuperada = db.Table<CondicoesPerigosa>().ToList();
                List<CondicoesPerigosa> Inserir = new List<CondicoesPerigosa>();
                List<CondicoesPerigosa> Atulizar = new List<CondicoesPerigosa>();
                // No stored rows: every non-"D" record is inserted without parsing any timestamp.
                if (ListaRecuperada == null || ListaRecuperada.Count() <= 0)
                {
                    //Salva nova lista
                    InsertAll(ListaInserir);
                    return;
                }

                //Verificar se esse registro já existe
                foreach (CondicoesPerigosa Obj in ListaInserir)
                {
                    // Matching needs an OID above 0, so records with OID 0 or less go straight to
                    // Inserir.
                    CondicoesPerigosa registro = ListaRecuperada.Where(x => x.OID == Obj.OID && x.OID > 0).FirstOrDefault();
                    // Parse, format with "G" and parse again keeps whole seconds only, then the
                    // result is converted to UTC. For example, 08:45:12.999 locally against
                    // 08:45:12.001 from the server compares equal. A missing local SYNC_DATE
                    // leaves DFone null.
                    DateTime? DFone = registro?.SYNC_DATE != null ? DateTime.Parse(DateTime.Parse(registro?.SYNC_DATE ?? DateTime.Now.ToString()).ToString("G")).ToUniversalTime() : (DateTime?)null;
                    DateTime DMobile = DateTime.Parse(DateTime.Parse(Obj.SYNC_DATE).ToString("G")).ToUniversalTime();


                    // A null DFone makes this false while registro is not null, so the record is
                    // dropped. A strictly newer local stamp drops it as well.
                    if (registro != null && DFone <= DMobile)
                    {
                        // Copies the stored row's ID so UpdateAll overwrites that row.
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
                // Rethrows with only the inner message after the method and class names.
                throw new Exception("Método: InserirOuAtualizarSinc <br/> Classe: CondicoesPerigosasRepository <br/> " + ex.Message);
            }

        }

        public static int UpdateAll(List<CondicoesPerigosa> list)
        {
            try
            {
                // Null or empty input returns 0 without a database call.
                if (list == null || list.Count == 0)
                    return 0;

                return db.UpdateAll(list);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: UpdateAll <br/> Classe: Repository <br/> " + ex.Message);
            }

        }

        public static int InsertAll(List<CondicoesPerigosa> list)
        {
            try
            {
                // Returns 0 for a null or empty list; otherwise it returns the row count from
                // db.InsertAll.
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
