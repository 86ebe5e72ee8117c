/*
 * Syncs the local Agente table with server records and reads it back. InserirOuAtualizarSinc
 * removes rows for "D" records, then takes the current table through Get and, for each remaining
 * record, either inserts it, overwrites the stored row with the same OID when the server stamp is
 * not older, or leaves the stored row alone. Every step uses the shared db connection, and any
 * failure is rethrown with the method and class name in front of the message.
 */
using CalleRo.Domain.Entidades;
using SQLite.Net;
using System;
using System.Collections.Generic;
using System.Linq;


namespace CalleRo.PCL.Banco.Repositorios
{
    public static class AgenteRepository
    {
        /// <summary>
        /// Shared connection taken from ConexaoSQLite.db at first use of the class.
        /// </summary>
        static SQLiteConnection db = ConexaoSQLite.db;
        public static int DeleteAll()
        {
            // Returns the count of deleted rows.
            return db.Execute("DELETE FROM Agente");
        }

        /// <summary>
        /// Merges server records: new OIDs are inserted, existing ones are replaced when the server
        /// SYNC_DATE is the same or later, and "D" records delete the local row with their OID.
        /// </summary>
        public static void InserirOuAtualizarSinc(List<Agente> Lista)
        {
            try
            {
                //Verificar se veio registros
                if (Lista == null || Lista.Count() <= 0)
                    return;

                // Records without Acao "D", including a null Acao, go on to the insert-or-update
                // pass.
                List<Agente> ListaInserir = Lista.Where(x => x.Acao != "D").ToList();
                List<Agente> ListaRemover = Lista.Where(x => x.Acao == "D").ToList();
                // Deletes run before the read below, so the merge never sees the rows they remove.
                foreach (var Obj in ListaRemover)
                    db.Execute("DELETE FROM Agente WHERE OID = ?", Obj.OID);

                // Get has no GCRecord filter, so the merge compares against every stored row.
                List<Agente> ListaRecuperada = Get();
                List<Agente> Inserir = new List<Agente>();
                List<Agente> Atulizar = new List<Agente>();
                // Nothing stored locally: all non-"D" records go in unchecked, and no timestamps
                // are parsed.
                if (ListaRecuperada == null || ListaRecuperada.Count() <= 0)
                {
                    //Salva nova lista
                    InsertAll(ListaInserir);
                    return;
                }

                //Verificar se esse registro já existe
                foreach (Agente Obj in ListaInserir)
                {
                    // An incoming OID of 0 or below never finds a match and ends up in Inserir.
                    Agente registro = ListaRecuperada.Where(x => x.OID == Obj.OID && x.OID > 0).FirstOrDefault();
                    // Both stamps go through Parse, ToString("G") and Parse again, which cuts them
                    // to whole seconds before the UTC conversion, so 09:00:05.900 and 09:00:05.100
                    // compare as equal.
                    DateTime? DFone = registro?.SYNC_DATE != null ? DateTime.Parse(DateTime.Parse(registro?.SYNC_DATE ?? DateTime.Now.ToString()).ToString("G")).ToUniversalTime() : (DateTime?)null;
                    DateTime DMobile = DateTime.Parse(DateTime.Parse(Obj.SYNC_DATE).ToString("G")).ToUniversalTime();


                    // A null DFone makes this false, and the else branch needs registro to be
                    // null, so such a record is skipped; the same happens when the stored stamp is
                    // newer.
                    if (registro != null && DFone <= DMobile)
                    {
                        // Keeps the stored row's ID so UpdateAll replaces that row.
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
                throw new Exception("Método: InserirOuAtualizarSinc <br/> Classe: AgenteRepository <br/> " + ex.Message);
            }

        }

        public static int UpdateAll(List<Agente> list)
        {
            try
            {
                // Returns 0 for null or empty input without a database call.
                if (list == null || list.Count == 0)
                    return 0;

                return db.UpdateAll(list);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: UpdateAll <br/> Classe: Repository <br/> " + ex.Message);
            }
        }

        public static int InsertAll(List<Agente> list)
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

        public static List<Agente> Get()
        {
            // No GCRecord filter: rows with any GCRecord value are returned.
            List<Agente> a = db.Table<Agente>().ToList();
            return a;
        }
    }
}
