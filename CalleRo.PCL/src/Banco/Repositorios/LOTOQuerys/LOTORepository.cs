/*
 * Stores LOTO records in the local SQLite database and tracks which must be sent. Records are
 * matched by two keys: the OID, which counts only when positive, and a MobileID GUID generated on
 * the device. InserirOuAtualizar saves one record, and AtualizarOuDeletar replaces the local
 * copies of a received batch. ArquivarLOTO marks one record archived so GetAll stops returning it.
 * RenovarBloqueios copies the BloqueioLOTO rows of one LOTO onto another and inserts them through
 * LOTOBloqueioRepository.
 */
using Newtonsoft.Json;
using CalleRo.Domain.Entidades;
using CalleRo.Domain.Entidades.LOTOS;
using CalleRo.Domain.Enums;
using CalleRo.PCL.Auxiliar;
using CalleRo.PCL.Banco.Repositorios.LOTOQuerys;
using SQLite.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CalleRo.PCL.Banco.Repositorios.LOTOQuerys
{
    public static class LOTORepository
    {
        static SQLiteConnection db = ConexaoSQLite.db;
        public static List<LOTO> GetAll()
        {
            // Archived records are excluded; GetAllLotos returns them as well.
            return db.Table<LOTO>().Where(x => x.Status != StatusLOTO.Arquivado).ToList();
        }
        public static List<LOTO> GetAllLotos()
        {
            return db.Table<LOTO>().ToList();
        }
        public static int InsertAll(List<LOTO> Lista)
        {
            try
            {
                if (Lista == null || Lista.Count == 0) return 0;
                return db.InsertAll(Lista, true);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: InsertAll <br/> Classe: LOTORepository <br/> " + ex.Message);
            }
        }
        
        public static List<LOTO> RetornarLOTOsEnvio()
        {
            // Records flagged NovoOuAtualizado are the ones pending upload.
            return db.Table<LOTO>().Where(x => x.StatusRegistro == StatusRegistro.NovoOuAtualizado).ToList();
        }
        
        public static List<LOTO> RetornarLOTOsMaquina(int Maquina)
        {
            return db.Table<LOTO>().Where(x => x.Maquina == Maquina).ToList();
        }
        
        public static void ArquivarLOTO(LOTO loto)
        {
            try
            {
                    // Matches by OID only when it is positive, so an OID of 0 never hits every
                    // unsent row, or else by MobileID.
                    db.Execute("Update LOTO set Status = ? where (OID = ? AND OID > 0) OR MobileID = ?", StatusLOTO.Arquivado, loto.OID, loto.MobileID);
            }
            catch (Exception ex)
            {

            }
        }

        public static void InserirOuAtualizar(LOTO loto)
        {
            // A record without a MobileID gets a new GUID before the lookup, so it can then only
            // match an existing row by OID.
            if (string.IsNullOrEmpty(loto.MobileID))
                loto.MobileID = Guid.NewGuid().ToString();

            // A record in Erro is reset to Planejado whenever it is saved.
            if (loto.Status == StatusLOTO.Erro)
                loto.Status = StatusLOTO.Planejado;

            List<string> ListaMobileId = new List<string>();
            // Loads every stored MobileID and OID, dropping empty strings and zeros so that an
            // unset key never counts as a match.
            ListaMobileId = db.Table<LOTO>().Select(b => b.MobileID).Where(z => z != "").ToList();

            List<int> ListaOids = new List<int>();
            ListaOids = db.Table<LOTO>().Select(b => b.OID).Where(z => z != 0).ToList();

            if (ListaMobileId.Contains(loto.MobileID) || ListaOids.Contains(loto.OID))
            {
                db.Update(loto);
            }
            else
            {
                db.Insert(loto);
            }
        }

        public static void AtualizarOuDeletar(List<LOTO> Lista,StatusRegistro statusregistro)
        {
            try
            {

                if (Lista != null && Lista.Count > 0)
                {
                    // Entries with Acao "D" are deleted below but not inserted back.
                    List<LOTO> ListaAtual = Lista.Where(x => x.Acao != "D").ToList();


                    var TesteTable = db.Table<LOTO>().FirstOrDefault();
                    // Entries to be reinserted that are in Erro are reset to Planejado, as
                    // InserirOuAtualizar does.
                    ListaAtual.Where(x => x.Status == StatusLOTO.Erro).ForEach(Loto => { Loto.Status = StatusLOTO.Planejado; });


                    if (TesteTable != null)
                    {
                        if (Device.RuntimePlatform == "iOS")
                        {
                            // On iOS every id goes into two statements, one by OID and one by
                            // MobileID, so a row is removed if either key matches.
                            List<int> ListOids = Lista.Where(x => x.OID > 0).Select(y => y.OID).ToList();
                            List<string> ListMobileids = Lista.Where(x => !string.IsNullOrEmpty(x.MobileID)).Select(y => y.MobileID).ToList();
                            DeletarRegistrosOID(ListOids);
                            DeletarRegistrosMobile(ListMobileids);

                        }
                        else if (Device.RuntimePlatform == "Android")
                        {
                            var Lotos = new List<List<LOTO>>();

                            // Batches of at most 499 are cut from the front of Lista itself, so
                            // the caller's list is empty afterwards, while ListaAtual, built
                            // earlier, is unaffected; 1000 entries give 499, 499 and 2.
                            for (int i = Lista.Count, h = 0; h < i; h++)
                            {
                                if (Lista.Count <= 0) break;
                                var lotes = Lista.Take(499).ToList();
                                Lotos.Add(lotes);
                                Lista.RemoveRange(0, lotes.Count);
                            }

                            for (int a = 0; a < Lotos.Count(); a++)
                            {
                                List<int> ListOids = Lotos[a].Where(x => x.OID > 0).Select(y => y.OID).ToList();
                                List<string> ListMobileids = Lotos[a].Where(x => !string.IsNullOrEmpty(x.MobileID)).Select(y => y.MobileID).ToList();
                                DeletarRegistrosOID(ListOids);
                                DeletarRegistrosMobile(ListMobileids);
                            }


                        }
                    }

                    // Every reinserted record gets the StatusRegistro chosen by the caller before
                    // the transactional insert.
                    ListaAtual.ForEach(Xamarin => { Xamarin.StatusRegistro = statusregistro;});
                    InsertAll(ListaAtual);
                    
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Método: InserirOuAlterar <br/> Classe: LOTORepository <br/> " + ex.Message);
            }
        }
       
        
        public static int DeletarRegistrosMobile(List<string> OIDS)
        {
            try
            {
                if (OIDS == null || OIDS.Count <= 0) return 0;
                string PlaceHolders = string.Join(",", OIDS.Select(x => "?").ToList());

                // MobileIDs are bound as parameters, one "?" each.
                return db.Execute("delete from LOTO where MobileID in (" + PlaceHolders + ")", OIDS.ToArray());
            }
            catch (Exception ex)
            {
                throw new Exception("Método: DeletarRegistrosMobile <br/> Classe: LOTORepository <br/> " + ex.Message);
            }
        }

        public static int DeletarRegistrosOID(List<int> OIDS)
        {
            try
            {
                if (OIDS == null || OIDS.Count <= 0) return 0;
                string PlaceHolders = string.Join(",", OIDS.Select(x => "?").ToList());

                return db.Execute("delete from LOTO where oid in (" + PlaceHolders + ")", OIDS.Select(x => x.ToString()).ToArray());
            }
            catch (Exception ex)
            {
                throw new Exception("Método: DeletarRegistrosOID <br/> Classe: LOTORepository <br/> " + ex.Message);
            }
        }

        public static void RenovarBloqueios(string MobileIDLOTO,int OidLOTO,string MobileIDLOTOClonar)
        {
            try
            {
               // Loads all BloqueioLOTO rows into memory and keeps those linked to OidLOTO when it
               // is positive, or those linked by MobileIDLOTOClonar whose GCRecord is empty or
               // "0"; the GCRecord test applies only to the MobileID match.
               List<BloqueioLOTO> ListaBloqueiosOriginal = db.Table<BloqueioLOTO>().ToList().Where(x => (x.LOTO > 0 && x.LOTO == OidLOTO) || ((!string.IsNullOrEmpty(x.MobileIDLOTO)) && x.MobileIDLOTO == MobileIDLOTOClonar && (string.IsNullOrEmpty(x.GCRecord) || x.GCRecord == 0.ToString()))).ToList();
                ListaBloqueiosOriginal.ForEach(x =>
                {
                    // Each copy becomes a new record: OID 0, a fresh MobileID, linked to the
                    // target LOTO only by MobileIDLOTO, and flagged for upload.
                    x.OID = 0;
                    x.MobileID = Guid.NewGuid().ToString();
                    x.MobileIDLOTO = MobileIDLOTO;
                    x.SYNC_DATE = DateTime.UtcNow;
                    x.LOTO = 0;
                    x.StatusRegistro = StatusRegistro.NovoOuAtualizado;
                    // When only a URL is stored, the image is downloaded, blocking on .Result, so
                    // the copy carries its own image data.
                    x.UploadImagem1 = x.UploadImagem1 == null && !string.IsNullOrEmpty(x.URLImagem1) ? ImagemAuxiliar.BaixarImagem(x.URLImagem1).Result : x.UploadImagem1;
                    x.UploadImagem2 = x.UploadImagem2 == null && !string.IsNullOrEmpty(x.URLImagem2) ? ImagemAuxiliar.BaixarImagem(x.URLImagem2).Result : x.UploadImagem2;

                });

                // Only the copies are inserted; no update is issued for the source rows.
                LOTOBloqueioRepository.InsertAll(ListaBloqueiosOriginal);
            }
            catch(Exception ex)
            {
                throw new Exception("Método: AtualizarFatorRisco <br/> Classe: FatorRiscoRepository <br/> " + ex.Message);
            }
        }
    }

       
}
