/*
 * Keeps the local SQLite table of BloqueioLOTO rows in step with incoming lists and answers
 * queries on it, with every method using one shared connection. Rows whose StatusRegistro is
 * NovoOuAtualizado are the ones handed out for sending, and a non-empty GCRecord hides a row from
 * the per-LOTO lookup. AtualizarOuDeletar replaces stored rows by deleting any that share an OID
 * or MobileID with the incoming list, then inserting the kept ones through InsertAll.
 * ExcluirBloqueio does not remove rows; it marks them so the sending query picks them up.
 */
using CalleRo.Domain.Entidades.LOTOS;
using CalleRo.PCL.Banco.Repositorios.LOTOQuerys;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using CalleRo.Domain.Enums;

namespace CalleRo.PCL.Banco.Repositorios.LOTOQuerys
{
    public static class LOTOBloqueioRepository
    {

        /// <summary>
        /// Read from ConexaoSQLite.db once, when the class is first used; every method below runs
        /// on this same connection.
        /// </summary>
        static SQLite.Net.SQLiteConnection db = ConexaoSQLite.db;

        public static List<BloqueioLOTO> RetornarLOTOsBloqueioEnvio()
        {
            // Rows waiting to be sent, including soft-deleted ones marked by ExcluirBloqueio.
            return db.Table<BloqueioLOTO>().Where(x => x.StatusRegistro == StatusRegistro.NovoOuAtualizado).ToList();
        }

        public static List<BloqueioLOTO> RetornarLOTOsBloqueioLOTO(int Loto, string MobileLOTO)
        {
            // A positive Loto takes precedence; MobileLOTO is used only when Loto is zero or
            // negative, and an empty list comes back when neither is usable.
            if (Loto > 0)
            {
                // The GCRecord check runs in memory after the query, so rows with any non-empty
                // GCRecord, such as '999' soft deletes, are dropped.
                List<BloqueioLOTO> lotos = db.Table<BloqueioLOTO>().Where(x => x.LOTO == Loto).ToList().Where(x => String.IsNullOrEmpty(x.GCRecord)).ToList();

                return lotos;
            }
            else if (!String.IsNullOrEmpty(MobileLOTO))
            {
                List<BloqueioLOTO> lotos = db.Table<BloqueioLOTO>().Where(x => x.MobileIDLOTO == MobileLOTO).ToList().Where(x => String.IsNullOrEmpty(x.GCRecord)).ToList();
                return lotos;
            }
            return new List<BloqueioLOTO>();
        }
        public static void InserirOuAtualizar(List<BloqueioLOTO> Lista)
        {
            if (Lista == null || Lista.Count <= 0)
                return;

            List<String> MobilesPresentesnoBanco = new List<string>();
            // Empty MobileIDs here and zero OIDs below are left out, so those placeholder values
            // never count as a match.
            MobilesPresentesnoBanco = db.Table<BloqueioLOTO>().Select(b => b.MobileID).Where(z => z != "").ToList();

            List<Int32> OIDSPresentesnoBanco = new List<int>();
            OIDSPresentesnoBanco = db.Table<BloqueioLOTO>().Select(b => b.OID).Where(z => z != 0).ToList();

            //Pegando os Bloqueios que ainda não estão no banco
            List<BloqueioLOTO> InserirOuAtualizar = Lista.Where(x => !MobilesPresentesnoBanco.Contains(x.MobileID) && !OIDSPresentesnoBanco.Contains(x.OID)).ToList();
            // A row matching on either key is updated; only rows matching on neither are inserted.
            // An incoming row with OID 5 and an empty MobileID is updated when OID 5 is stored.
            List<BloqueioLOTO> Atualizar = Lista.Where(x => MobilesPresentesnoBanco.Contains(x.MobileID) || OIDSPresentesnoBanco.Contains(x.OID)).ToList();

            //Inserindo os registros que não estão cadastrados
            db.InsertAll(InserirOuAtualizar, true);

            //Atualizando os registros já cadastrados
            db.UpdateAll(Atualizar, true);

        }
        public static void AtualizarOuDeletar(List<BloqueioLOTO> Lista, StatusRegistro StatusRegistro)
        {
            try
            {
                if (Lista == null || Lista.Count <= 0)
                    return;

                // Chosen before the deletes and before the Android branch empties Lista. Since &&
                // binds tighter than ||, a row is kept when its Acao is not "D" and GCRecord is
                // empty, or when it is a pending soft delete (NovoOuAtualizado with GCRecord
                // "999"); rows with Acao "D" are deleted and not reinserted.
                List<BloqueioLOTO> ListaInserir = Lista.Where(x => x.Acao != "D" && String.IsNullOrEmpty(x.GCRecord) || x.StatusRegistro == StatusRegistro.NovoOuAtualizado && x.GCRecord == "999").ToList();
                // Deletes run only when the table already holds a row; on platforms other than iOS
                // and Android nothing is deleted before the insert.
                if (db.Table<BloqueioLOTO>().FirstOrDefault() != null)
                {
                    if (Device.RuntimePlatform == "iOS")
                    {
                        List<Int32> idsAtualizarporOID = Lista.Where(x => x.OID > 0).Select(y => y.OID).ToList();
                        List<String> idsAtualizarporMobile = Lista.Where(x => !String.IsNullOrEmpty(x.MobileID)).Select(y => y.MobileID).ToList();

                        DeletarRegistrosOID(idsAtualizarporOID);
                        DeletarRegistrosMobile(idsAtualizarporMobile);
                    }
                    else if (Device.RuntimePlatform == "Android")
                    {
                        // Splits Lista into batches of at most 499 so each delete gets a bounded
                        // number of placeholders; 1200 rows give batches of 499, 499 and 202.
                        List<System.Collections.Generic.List<BloqueioLOTO>> LimitePorVezesinSERT = new List<List<BloqueioLOTO>>();

                        int ContadorAux = Lista.Count;
                        for (int i = 0; i < ContadorAux; i++)
                        {
                            if (Lista.Count <= 0)
                                break;
                            List<BloqueioLOTO> dado = Lista.Take(((499))).ToList();

                            LimitePorVezesinSERT.Add(dado);
                            // Removes the batch from the caller's list, so after this loop the
                            // list passed in is empty; the loop stops early once it is.
                            Lista.RemoveRange(0, dado.Count);
                        }
                        for (int i = 0; i < LimitePorVezesinSERT.Count(); i++)
                        {
                            List<Int32> idsAtualizarporOID = LimitePorVezesinSERT[i].Where(x => x.OID > 0).Select(y => y.OID).ToList();
                            List<String> idsAtualizarporMobile = LimitePorVezesinSERT[i].Where(x => !String.IsNullOrEmpty(x.MobileID)).Select(y => y.MobileID).ToList();

                            DeletarRegistrosOID(idsAtualizarporOID);
                            DeletarRegistrosMobile(idsAtualizarporMobile);
                        }
                    }
                }
                // Overwrites each kept row's status with the value passed in; NovoOuAtualizado
                // marks them for sending.
                ListaInserir.ForEach(c => c.StatusRegistro = StatusRegistro);

                InsertAll(ListaInserir);
            }
            catch (Exception ex)
            {
                // Only the original exception's message is carried over; it is not attached as the
                // inner exception.
                throw new Exception("Método: InserirOuAlterar <br/> Classe: LOTORepository <br/> " + ex.Message);
            }
        }
        internal static List<BloqueioLOTO> GetAll()
        {
            return db.Table<BloqueioLOTO>().ToList();
        }
        public static int InsertAll(List<BloqueioLOTO> Lista)
        {
            try
            {
                // Returns 0 for null or empty input, otherwise the count reported by the insert.
                if (Lista == null || Lista.Count == 0)
                    return 0;

                return db.InsertAll(Lista, true);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: InsertAll <br/> Classe: LOTOBloqueioRepository <br/> " + ex.Message);
            }
        }
        public static int DeletarRegistrosMobile(List<string> OIDS)
        {
            try
            {
                if (OIDS == null || OIDS.Count <= 0)
                    return 0;

                // One ? placeholder per id, so three ids give 'in (?,?,?)'; the values are bound
                // as parameters, not written into the SQL.
                string Ids = string.Join(",", OIDS.Select(x => "?").ToList());
                return (db.Execute("delete from BloqueioLOTO where MobileID in (" + Ids + ")", OIDS.ToArray()));
            }
            catch (Exception ex)
            {
                throw new Exception("Método: DeletarRegistrosMobile <br/> Classe: LOTOBloqueioRepository <br/> " + ex.Message);
            }
        }
        public static int DeletarRegistrosOID(List<Int32> OIDS)
        {
            try
            {
                if (OIDS == null || OIDS.Count <= 0)
                    return 0;

                string Ids = string.Join(",", OIDS.Select(x => "?").ToList());
                // Same placeholder scheme as DeletarRegistrosMobile, with each integer OID bound
                // as its string form.
                return (db.Execute("delete from BloqueioLOTO where oid in (" + Ids + ")", OIDS.Select(x => x.ToString()).ToArray()));
            }
            catch (Exception ex)
            {
                throw new Exception("Método: DeletarRegistrosOID <br/> Classe: LOTORepository <br/> " + ex.Message);
            }
        }

        public static BloqueioLOTO RetornarBloqueioOID(int OID)
        {
            // Null when no row has this OID.
            return db.Table<BloqueioLOTO>().Where(X => X.OID == OID).FirstOrDefault();
        }

        /// <summary>
        /// After this update the row is returned by RetornarLOTOsBloqueioEnvio and skipped by
        /// RetornarLOTOsBloqueioLOTO; if passed back to AtualizarOuDeletar it is among the rows
        /// reinserted.
        /// </summary>
        public static void ExcluirBloqueio(int OID, string MobileID)
        {
            // Soft delete: the row is marked with gcrecord '999' and queued for transfer instead
            // of removed. MobileID is used only for rows never given a server OID.
            db.Execute("update BloqueioLOTO set gcrecord = '999', StatusRegistro = ? where (OID > 0 and OID = ?) or (OID = 0 and MobileId != '' and MobileId = ?)", StatusRegistro.NovoOuAtualizado, OID, MobileID);
        }
    }
}
