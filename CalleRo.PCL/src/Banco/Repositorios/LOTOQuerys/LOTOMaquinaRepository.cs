/*
 * Replaces local Maquina rows with a freshly received list. AtualizarOuDeletar deletes, by OID,
 * every stored row that appears in the incoming list. It then inserts back only the entries whose
 * GCRecord is empty, so entries that carry a GCRecord end up removed locally. Deletion runs only
 * when the table already holds a row, and it differs by platform: one statement on iOS, batches on
 * Android. All methods share the single connection held in db.
 */
using Newtonsoft.Json;
using CalleRo.Domain.Entidades;
using CalleRo.Domain.Entidades.LOTOS;
using CalleRo.PCL.Auxiliar;
using CalleRo.PCL.Banco.Repositorios.LOTOQuerys;
using SQLite.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace CalleRo.PCL.Banco.Repositorios.LOTOQuerys
{
    public static class LOTOMaquinaRepository
    {
        /// <summary>
        /// Read from ConexaoSQLite.db once, when the class is initialized, so a later reassignment
        /// of that field is not seen here.
        /// </summary>
        static SQLiteConnection db = ConexaoSQLite.db;


        public static List<Maquina> RetornarMaquinasLOTO()
        {
            // Active machines are those whose GCRecord is null or empty.
            return db.Table<Maquina>().Where(x => string.IsNullOrEmpty(x.GCRecord)).ToList();
        }


        public static void AtualizarOuDeletar(List<Maquina> Lista)
        {
            try
            {
                // Copied so the Android batching, which removes items as it goes, leaves the
                // caller's list intact; a null Lista throws here and is rethrown wrapped.
                List<Maquina> ListaCopia = new List<Maquina>(Lista);
                if (ListaCopia != null && ListaCopia.Count > 0)
                {
                    List<Maquina> ListaAtual = ListaCopia.Where(x => string.IsNullOrEmpty(x.GCRecord)).ToList();

                    // Probe for any existing row; on an empty table the deletes are skipped and
                    // only the insert runs.
                    var TesteTable = db.Table<Maquina>().FirstOrDefault();

                    if (TesteTable != null)
                    {
                        // On a platform that is neither iOS nor Android, nothing is deleted before
                        // the insert.
                        if (Device.RuntimePlatform == "iOS")
                        {
                            DeletarRegistrosOID(ListaCopia.Where(x => x.OID > 0).Select(y => y.OID).ToList());

                        }
                        else if (Device.RuntimePlatform == "Android")
                        {
                            var Maquinas = new List<List<Maquina>>();

                            // Cuts chunks of at most 499 so each delete binds at most 499
                            // parameters; 1200 machines give chunks of 499, 499 and 202.
                            for (int i = ListaCopia.Count, h = 0; h < i; h++)
                            {
                                if (ListaCopia.Count <= 0) break;
                                var lotes = ListaCopia.Take(499).ToList();
                                Maquinas.Add(lotes);
                                ListaCopia.RemoveRange(0, lotes.Count);
                            }

                            for (int a = 0; a < Maquinas.Count(); a++)
                            {
                                // Entries with an OID of 0 or below are never deleted by id.
                                DeletarRegistrosOID(Maquinas[a].Where(x => x.OID > 0).Select(y => y.OID).ToList());
                            }


                        }
                    }
                    InsertAll(ListaAtual);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Método: InserirOuAlterar <br/> Classe: MaquinaRepository <br/> " + ex.Message);
            }
        }

        public static List<Maquina> GetAll()
        {
            return db.Table<Maquina>().ToList();
        }

        public static int InsertAll(List<Maquina> Lista)
        {
            try
            {
                if (Lista == null || Lista.Count == 0) return 0;
                // The second argument runs the whole insert inside one transaction.
                return db.InsertAll(Lista, true);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: InsertAll <br/> Classe: LOTOBloqueioRepository <br/> " + ex.Message);
            }
        }
        public static int DeletarRegistrosOID(List<int> OIDS)
        {
            try
            {
                if (OIDS == null || OIDS.Count <= 0) return 0;
                // One "?" per id, so three ids give "?,?,?", with the values bound as parameters.
                string PlaceHolders = string.Join(",", OIDS.Select(x => "?").ToList());

                return db.Execute("delete from Maquina where oid in (" + PlaceHolders + ")", OIDS.Select(x => x.ToString()).ToArray());
            }
            catch (Exception ex)
            {
                throw new Exception("Método: DeletarRegistrosOID <br/> Classe: MaquinaRepository <br/> " + ex.Message);
            }
        }
    }
}
