/*
 * Reads and writes the SQLite Unidade table through one static connection shared by every method.
 * Rows with Tipo 1 are handled apart from all other rows, and lookups key either on the server OID
 * or on the string MobileID. InserirOuAlterar is the bulk sync path: it deletes rows matching the
 * incoming list by OID, MobileID or Descricao/Superior, then reinserts every item not marked "D".
 * InsertAllWithSyncDataCompare instead merges item by item, keeping whichever copy has the later
 * SYNC_DATE. Most failures are rethrown as a plain Exception carrying the method name and the
 * original message joined with "<br/>". ContarQtdeMaquinas recomputes per-unit machine totals from
 * the MAQUINA table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalleRo.Domain.Entidades;
using SQLite.Net;
using Xamarin.Forms;

namespace CalleRo.PCL.Banco.Repositorios
{
    public static class UnidadeRepository
    {
        /// <summary>
        /// The reference is copied from ConexaoSQLite.db when this class is first used, so a later
        /// reassignment of ConexaoSQLite.db is not seen here.
        /// </summary>
        static SQLiteConnection db = ConexaoSQLite.db;

        #region MÉTODOS PADRÕES

        /// <summary>
        /// Looks up by primary key; SQLite.Net's Find yields null when no row has that key.
        /// </summary>
        public static Unidade Get(int id)
        {
            return db.Find<Unidade>(id);
        }

        /// <summary>
        /// Loads the whole table into memory; GetAll does exactly the same.
        /// </summary>
        public static List<Unidade> Get()
        {
            return db.Table<Unidade>().ToList();
        }

        /// <summary>
        /// Returns the number of rows inserted, or 0 for a null or empty list without touching the
        /// database.
        /// </summary>
        public static int InsertAll(List<Unidade> Unidades)
        {
            try
            {
                if (Unidades == null || Unidades.Count == 0)
                    return 0;

                // runInTransaction makes the batch all-or-nothing, so a failing row leaves none of
                // the list inserted.
                return db.InsertAll(Unidades, runInTransaction: true);
            }
            catch (Exception e)
            {
                // Only the original message text is carried into the new exception.
                throw new Exception("Método: InsertAll <br/> Classe: Repository <br/> " + e.Message);
            }
        }

        public static int Insert(Unidade Unidade)
        {
            return db.Insert(Unidade);
        }

        public static int Update(Unidade Unidade)
        {
            return db.Update(Unidade);
        }

        public static List<Unidade> GetAll()
        {
            return db.Table<Unidade>().ToList();
        }

        #endregion

        #region MÉTODO PERSONALIZADOS

        /// <summary>
        /// Returns null, not an empty list, when the mapping list is null or empty.
        /// </summary>
        public static List<Unidade> RetornarUnidadesPorMapeamento(List<Mapeamento> Lista)
        {
            if (Lista != null && Lista.Count > 0)
            {
                // Loads every Tipo 1 row and drops non-positive OIDs in memory before joining.
                var linqData = GetTarefa()
                               .Where(x => x.OID > 0);

                // The grouping only yields the distinct Unidade keys; the per-group OID lists are
                // built and then discarded. Because the join compares against OID.ToString(), the
                // keys are strings and must match exactly, so "05" would not match OID 5.
                var linqUnidade = Lista.GroupBy(map => map.Unidade, uni => uni.OID, (a, b) => new { UnidadeID = a, OIDSUnidadeID = b.ToList() })
                                                                           .Select(x => x.UnidadeID)
                                                                           .ToList();

                // Example: mappings with Unidade "5", "5", "7" give keys "5" and "7", so the Tipo
                // 1 rows with OID 5 and 7 come back once each. Each result is a new object holding
                // only the listed fields; all other properties keep their defaults.
                return linqData.Join(linqUnidade,
                                  Uni => Uni.OID.ToString(),
                                  Oid => Oid,
                                  (Uni, Oid) => new Unidade()
                                  {
                                      OID = Uni.OID,
                                      Descricao = Uni.Descricao,
                                      MobileID = Uni.MobileID,
                                      Nivel = Uni.Nivel,
                                      Superior = Uni.Superior,
                                      Tipo = Uni.Tipo,
                                      _Hierarquia = Uni._Hierarquia,
                                      TarefaWCM = Uni.TarefaWCM
                                  }).ToList();
            }

            return null;
        }

        public static Unidade RetornarSuperiorPorOID(int OID)
        {
            // Returns the first non-Tipo-1 row with this OID, or null.
            return db.Table<Unidade>().Where(Uni => Uni.OID == OID && Uni.Tipo != 1).FirstOrDefault();
        }

        public static Unidade RetornarDescricao(string Descricao, int Superior)
        {
            // Needs an exact Descricao match on a Tipo 1 row under the given Superior; the lambda
            // parameter name is only a variable.
            return db.Table<Unidade>().Where(Xamarin => Xamarin.Descricao == Descricao && Xamarin.Tipo == 1 && Xamarin.Superior == Superior).FirstOrDefault();
        }

        public static List<Unidade> RetornarPorSuperior(int OID)
        {
            // Returns the direct children of OID of every Tipo, not the deeper descendants.
            return db.Table<Unidade>().Where(Xamarin => Xamarin.Superior == OID).ToList();
        }

        public static Unidade RetornarPorOIDeTipo(int OID, int Tipo)
        {
            return db.Table<Unidade>().Where(Xamarin => Xamarin.OID == OID && Xamarin.Tipo == Tipo).FirstOrDefault();
        }

        public static Unidade RetornarUnidadePorID(int ID)
        {
            // OID values of 0 or below always give null, even if such a row exists.
            return db.Table<Unidade>().Where(x => x.OID == ID && x.OID > 0).FirstOrDefault();
        }

        public static Unidade RetornarUnidadePorIDeTipo(int ID, int Tipo)
        {
            return db.Table<Unidade>().Where(x => x.OID == ID && x.OID > 0 && x.Tipo == Tipo).FirstOrDefault();
        }

        /// <summary>
        /// A null or empty MobileID returns null without querying.
        /// </summary>
        public static Unidade RetornarUnidadePorMobileETipo(string ID, int Tipo)
        {
            if (!string.IsNullOrEmpty(ID))
            {
                return db.Table<Unidade>().Where(x => x.MobileID == ID && x.Tipo == Tipo).FirstOrDefault();
            }

            return null;
        }

        public static Unidade GetUnidadeByOID(int ID)
        {
            // Despite its name, this only returns Tipo 1 rows with a positive OID.
            return db.Table<Unidade>().Where(x => x.Tipo == 1 && x.OID == ID && x.OID > 0).FirstOrDefault();
        }

        public static Unidade GetUnidadeByMobile(string MobileID)
        {
            // Only matches Tipo 1 rows whose OID is zero or negative, and requires a non-empty
            // MobileID argument.
            return db.Table<Unidade>().Where(x => x.Tipo == 1 && x.OID <= 0 && !String.IsNullOrEmpty(MobileID) && x.MobileID == MobileID).FirstOrDefault();
        }

        public static List<Unidade> GetTarefa()
        {
            return db.Table<Unidade>().Where(x => x.Tipo == 1).ToList();
        }

        public static List<Unidade> GetTarefaForPost()
        {
            // Selects Tipo 1 rows that have no positive OID yet and are still flagged
            // NovoRegistro.
            return db.Table<Unidade>().Where(x => x.Tipo == 1 && x.OID <= 0 && x.NovoRegistro == true).ToList();
        }

        public static List<Unidade> GetUnidade()
        {
            // Rows with Tipo 100 or 0 only; any other non-1 Tipo is excluded.
            return db.Table<Unidade>().Where(x => x.Tipo == 100 || x.Tipo == 0).ToList();
        }

        public static List<Unidade> RetornarUnidadeNivel(int Nivel)
        {
            return db.Table<Unidade>().Where(x => x.Nivel == Nivel).ToList();
        }

        /// <summary>
        /// Includes rows of every Tipo that still carry NovoRegistro.
        /// </summary>
        public static List<Unidade> RetornarNovosRegistros()
        {
            return db.Table<Unidade>().Where(x => x.NovoRegistro == true).ToList();
        }

        public static List<Unidade> Retornar_DescricaoEID_Tarefas()
        {
            string SQL;

            try
            {
                // Only these three columns are read, so the other properties of the returned
                // objects are left at their defaults.
                SQL = ("SELECT Descricao,MobileID,OID FROM Unidade WHERE Tipo == 1");

                return db.Query<Unidade>(SQL);
            }

            catch (Exception)
            {
                // Any query error becomes null, while no matches gives an empty list.
                return null;
            }
        }

        /// <summary>
        /// Works row by row with no transaction, so an exception partway through leaves the earlier
        /// inserts and updates in place. A null list throws at the foreach.
        /// </summary>
        public static void InsertAllWithSyncDataCompare(List<Unidade> unidades)
        {
            foreach (var unidade in unidades)
            {
                // The unidade.OID > 0 test is on the incoming item, so an item with OID 0 or below
                // never finds a match and is always inserted. A match also needs the same
                // Superior.
                var result = db.Table<Unidade>().Where(a => unidade.OID > 0 && a.OID == unidade.OID && a.Superior == unidade.Superior).FirstOrDefault();

                if (result == null)
                {
                    Insert(unidade);
                }
                else
                {
                    // Both dates are parsed with DateTime.Parse under the current culture and
                    // converted to UTC. A null or unparsable SYNC_DATE throws and stops the loop.
                    var unidadeSyncDate = DateTime.Parse(unidade.SYNC_DATE).ToUniversalTime();
                    var resultSyncDate = DateTime.Parse(result.SYNC_DATE).ToUniversalTime();
                    // Only a strictly later incoming date overwrites the row. Equal or older dates
                    // leave the stored row untouched.
                    if (unidadeSyncDate > resultSyncDate)
                    {
                        // Only these five fields are copied onto the stored row; its other columns
                        // keep their stored values.
                        result.Descricao = unidade.Descricao;
                        result.Superior = unidade.Superior;
                        result.Tipo = unidade.Tipo;
                        result.SYNC_DATE = unidade.SYNC_DATE;
                        result.Ambientes = unidade.Ambientes;
                        Update(result);
                    }
                }

            }
        }

        public static void InserirOuAlterar(List<Unidade> Lista)
        {
            try
            {
                if (Lista != null && Lista.Count > 0)
                {
                    // Items whose Acao is anything other than "D", including null, are kept for
                    // reinsertion.
                    var ListaInserirAlterar = Lista.Where(x => x.Acao != "D").ToList();

                    #region REGISTROS AINDA NÃO EXISTENTE NO BANCO - INÍCIO

                    // On an empty table nothing is deleted and the items are inserted with
                    // NovoRegistro exactly as received.
                    if (db.Table<Unidade>().FirstOrDefault() == null)
                    {
                        InsertAll(ListaInserirAlterar);
                    }

                    #endregion REGISTROS AINDA NÃO EXISTENTE NO BANCO - FIM

                    #region IOS - INÍCIO

                    else if (Device.RuntimePlatform == "iOS")
                    {
                        #region DELETAR - INÍCIO

                        // The delete phase uses the full list, "D" items included, so existing
                        // copies of reinserted items are removed first and the insert acts as a
                        // replace.
                        List<int> ListaOIDSDeletarOID_IOS = Lista.Where(x => x.OID > 0 && x.Tipo != 1).Select(x => x.OID).ToList();
                        List<string> ListaOIDSDeletarMobileID_IOS = Lista.Where(x => !String.IsNullOrEmpty(x.MobileID) && x.Tipo != 1).Select(x => x.MobileID).ToList();
                        List<int> ListaOIDSTarefaDeletarOID_IOS = Lista.Where(x => x.OID > 0 && x.Tipo == 1).Select(x => x.OID).ToList();
                        List<string> ListaOIDSTarefaDeletarMobileID_IOS = Lista.Where(x => !String.IsNullOrEmpty(x.MobileID) && x.Tipo == 1).Select(x => x.MobileID).ToList();
                        // Items without a MobileID, of any Tipo, are removed by their Descricao
                        // and Superior.
                        List<Unidade> LstPraDeletarUnidade = Lista.Where(x => String.IsNullOrEmpty(x.MobileID)).ToList();

                        DeletarRegistrosOID(ListaOIDSDeletarOID_IOS);
                        DeletarRegistrosMobile(ListaOIDSDeletarMobileID_IOS);
                        DeletarTarefaOID(ListaOIDSTarefaDeletarOID_IOS);
                        DeletarTarefaMobile(ListaOIDSTarefaDeletarMobileID_IOS);
                        DeletarTarefaPorDesricao(LstPraDeletarUnidade);

                        #endregion DELETAR - FIM

                        // Reinserted items are marked as already synced.
                        ListaInserirAlterar.ForEach
                        (
                            Xamarin =>
                            {
                                Xamarin.NovoRegistro = false;
                            }
                        );

                        // On a platform other than iOS or Android with a non-empty table, neither
                        // branch runs and nothing is deleted or inserted.
                        InsertAll(ListaInserirAlterar);
                    }

                    #endregion IOS - FIM

                    #region ANDROID - INÍCIO

                    else if(Device.RuntimePlatform == "Android")
                    {
                        #region DELETAR - INÍCIO

                        int _TotalDeletarAndroid = 0;
                        List<List<Unidade>> LstComPaginacaoAndroid = new List<List<Unidade>>();

                        // Splits the list into chunks of at most 988 items. Example: 2000 items
                        // give chunks of 988, 988 and 24, then the emptied list triggers the
                        // break.
                        for (int i = 0, total = Lista.Count; i < total; i++)
                        {
                            if (Lista.Count <= 0)
                                break;
                            else
                            {
                                var _DadosAndroid = Lista.Take(988).ToList();
                                LstComPaginacaoAndroid.Add(_DadosAndroid);
                                // RemoveRange consumes the caller's list, so the list passed in is
                                // empty after this loop; ListaInserirAlterar was copied earlier
                                // and keeps its items.
                                Lista.RemoveRange(0, _DadosAndroid.Count);
                            }
                        }

                        // Each chunk runs the same five deletes as the iOS branch.
                        for (int i = 0; i < LstComPaginacaoAndroid.Count(); i++)
                        {
                            var lstOIDSComOID = LstComPaginacaoAndroid[i].Where(Y => Y.OID > 0 && Y.Tipo != 1).Select(X => X.OID).ToList();
                            var lstOIDSComMobileID = LstComPaginacaoAndroid[i].Where(Y => !string.IsNullOrEmpty(Y.MobileID) && Y.Tipo != 1).Select(X => X.MobileID).ToList();
                            var lstTarefaOIDSComOID = LstComPaginacaoAndroid[i].Where(Y => Y.OID > 0 && Y.Tipo == 1).Select(X => X.OID).ToList();
                            var lstTarefaOIDSComMobileID = LstComPaginacaoAndroid[i].Where(Y => !string.IsNullOrEmpty(Y.MobileID) && Y.Tipo == 1).Select(X => X.MobileID).ToList();
                            var drm = LstComPaginacaoAndroid[i].Where(Y => string.IsNullOrEmpty(Y.MobileID)).ToList();

                            _TotalDeletarAndroid += DeletarRegistrosOID(lstOIDSComOID);
                            _TotalDeletarAndroid += DeletarRegistrosMobile(lstOIDSComMobileID);
                            _TotalDeletarAndroid += DeletarTarefaOID(lstTarefaOIDSComOID);
                            _TotalDeletarAndroid += DeletarTarefaMobile(lstTarefaOIDSComMobileID);
                            _TotalDeletarAndroid += DeletarTarefaPorDesricao(drm);
                        }

                        #endregion DELETAR - FIM

                        ListaInserirAlterar.ForEach(x =>
                        {
                            x.NovoRegistro = false;
                        });

                        InsertAll(ListaInserirAlterar);
                    }
                    #endregion ANDROID - FIM

                }
            }
            catch (Exception e)
            {
                // Only the original message text is carried into the new exception.
                throw new Exception("Método: InserirOuAlterar <br/> Classe: UnidadeRepository <br/> " + e.Message);
            }
        }

        /// <summary>
        /// OID 0 with a MobileID updates by MobileID. A positive OID updates by OID. A negative
        /// OID, or OID 0 without a MobileID, changes nothing. Either update touches every row with
        /// that key, whatever its Tipo.
        /// </summary>
        public static void AlterarSequenciaUpdate(Unidade T)
        {
            try
            {
                if (T == null)
                    return;

                if (T.OID == 0 && !String.IsNullOrEmpty(T.MobileID))
                {
                    db.Execute
                    (
                        @"Update Unidade 
                Set
                    SequenciaExibicao = ?
                    where MobileID = ?      ",
                        T.SequenciaExibicao,
                        T.MobileID
                    );
                }
                else if (T.OID > 0)
                {
                    db.Execute
                    (
                        @"Update Unidade 
                Set
                    SequenciaExibicao = ?
                    where OID = ?      ",
                        T.SequenciaExibicao,
                        T.OID
                    );
                }
            }
            catch (Exception e)
            {
                throw new Exception("Método: AlterarComMobile <br/> Classe: UnidadeRepository <br/> " + e.Message);
            }
        }

        /// <summary>
        /// Matches on MobileID and writes the server OID and other fields, clearing NovoRegistro.
        /// Descricao and Tipo are not changed. A null MobileID matches nothing, since "= NULL" is
        /// never true in SQL.
        /// </summary>
        public static void AlterarComMobile(Unidade T)
        {
            try
            {
                if (T == null)
                    return;

                db.Execute
                    (
                        @"Update Unidade 
                Set
                    OID = ?,
                    Superior = ?,
                    SYNC_DATE = ?,
                    Ambientes = ?,
                    Caracterizacao = ?,
                    NumeroPessoas = ?,
                    UsuarioCadastro = ?,
                    NovoRegistro = ?
                    where MobileID = ?      ",
                        T.OID,
                        T.Superior,
                        T.SYNC_DATE,
                        T.Ambientes,
                        T.Caracterizacao,
                        T.NumeroPessoas,
                        T.UsuarioCadastro,
                        false,
                        T.MobileID
                    );
            }
            catch (Exception e)
            {
                throw new Exception("Método: AlterarComMobile <br/> Classe: UnidadeRepository <br/> " + e.Message);
            }
        }

        /// <summary>
        /// The null check sits outside the try, so a null argument simply returns. The update
        /// matches on both OID and Tipo, changes Descricao but not OID, and clears NovoRegistro.
        /// </summary>
        public static void AlterarComOID(Unidade T)
        {
            if (T == null)
                return;

            try
            {
                db.Execute
                (
                    @"Update Unidade 
                    Set 
                    Descricao = ?, 
                    Superior = ?, 
                    SYNC_DATE = ?, 
                    Ambientes = ?, 
                    Caracterizacao = ?, 
                    NumeroPessoas = ?, 
                    UsuarioCadastro = ?, 
                    NovoRegistro = ? 
                    where OID = ? and Tipo = ? ",
                    T.Descricao,
                    T.Superior,
                    T.SYNC_DATE,
                    T.Ambientes,
                    T.Caracterizacao,
                    T.NumeroPessoas,
                    T.UsuarioCadastro,
                    false,
                    T.OID,
                    T.Tipo
                );
            }
            catch (Exception e)
            {
                throw new Exception("Método: AlterarComOID <br/> Classe: UnidadeRepository <br/> " + e.Message);
            }
        }

        /// <summary>
        /// Runs one DELETE per item with no transaction and no Tipo filter; if one fails, the rows
        /// already deleted stay deleted.
        /// </summary>
        public static void DeletarComOID(List<Unidade> Lista)
        {
            try
            {
                if (Lista == null || Lista.Count <= 0)
                    return;

                foreach (var item in Lista)
                {
                    db.Execute
                    (
                        "Delete from Unidade where OID = ?", item.OID
                    );
                }
            }
            catch (Exception e)
            {
                throw new Exception("Método: DeletarComOID <br/> Classe: UnidadeRepository <br/> " + e.Message);
            }
        }

        /// <summary>
        /// Empties the table and returns the number of rows removed.
        /// </summary>
        public static int DeleteAll()
        {
            return db.Execute("DELETE FROM Unidade");
        }

        #region DELETAR TAREFA POR DESCRIÇÃO - INÍCIO

        /// <summary>
        /// Deletes rows of any Tipo. Descricao values are bound as parameters, while the integer
        /// Superior values are written into the SQL as literals. Each column is tested on its own,
        /// so items (A,1) and (B,2) also delete a row (A,2).
        /// </summary>
        public static int DeletarTarefaPorDesricao(List<Unidade> ListaTarefa)
        {
            try
            {
                if (ListaTarefa == null || ListaTarefa.Count <= 0)
                    return 0;

                // Builds one "?" placeholder per description, matching the array bound to Execute.
                var x = ListaTarefa.Select(X => X.Descricao).ToArray();
                var lstSup=ListaTarefa.Select(X => X.Superior).ToList();
                string v = String.Join(",", x.Select(_x => "?").ToList());

                return db.Execute("delete from Unidade where Descricao in (" + v + ") and Superior in (" + String.Join<int>(",",lstSup) + ")", x);
            }
            catch (Exception e)
            {
                throw new Exception("Método: DeletarTarefaPorDesricao <br/> Classe: UnidadeRepository <br/> " + e.Message);
            }
        }

        #endregion DELETAR TAREFA POR DESCRIÇÃO - FIM

        #region DELETAR REGISTROS - INÍCIO

        public static int DeletarRegistrosOID(List<int> OIDS)
        {
            try
            {
                if (OIDS == null || OIDS.Count <= 0)
                    return 0;

                // Builds one "?" per OID. The OIDs are bound as strings, and only non-Tipo-1 rows
                // are deleted. The result is the number of rows deleted.
                var o = String.Join(",", OIDS.Select(x => "?").ToList());

                return db.Execute("delete from Unidade where oid in (" + o + ") and Tipo != 1", OIDS.Select(x => x.ToString()).ToArray());
            }
            catch (Exception e)
            {
                throw new Exception("Método: DeletarRegistrosOID <br/> Classe: UnidadeRepository <br/> " + e.Message);
            }
        }

        /// <summary>
        /// Same as DeletarRegistrosOID, but only Tipo 1 rows are deleted.
        /// </summary>
        public static int DeletarTarefaOID(List<int> OIDS)
        {
            try
            {
                if (OIDS == null || OIDS.Count <= 0)
                    return 0;

                var o = String.Join(",", OIDS.Select(x => "?").ToList());

                return db.Execute("delete from Unidade where oid in (" + o + ") and Tipo = 1", OIDS.Select(x => x.ToString()).ToArray());
            }
            catch (Exception e)
            {
                throw new Exception("Método: DeletarTarefaOID <br/> Classe: UnidadeRepository <br/> " + e.Message);
            }
        }

        /// <summary>
        /// Matches rows by MobileID and deletes only non-Tipo-1 rows, returning the number deleted.
        /// </summary>
        public static int DeletarRegistrosMobile(List<string> OIDS)
        {
            try
            {
                if (OIDS == null || OIDS.Count <= 0)
                    return 0;

                var o = String.Join(",", OIDS.Select(x => "?").ToList());

                return db.Execute("delete from Unidade where MobileID in (" + o + ") and Tipo != 1", OIDS.ToArray());
            }
            catch (Exception e)
            {
                throw new Exception("Método: DeletarRegistrosMobile <br/> Classe: UnidadeRepository <br/> " + e.Message);
            }
        }

        /// <summary>
        /// Matches rows by MobileID and deletes only Tipo 1 rows.
        /// </summary>
        public static int DeletarTarefaMobile(List<string> OIDS)
        {
            try
            {
                if (OIDS == null || OIDS.Count <= 0)
                    return 0;

                var o = String.Join(",", OIDS.Select(x => "?").ToList());

                return db.Execute("delete from Unidade where MobileID in (" + o + ") and Tipo = 1", OIDS.ToArray());
            }
            catch (Exception e)
            {
                throw new Exception("Método: DeletarTarefaMobile <br/> Classe: UnidadeRepository <br/> " + e.Message);
            }
        }

        #endregion DELETAR REGISTROS - FIM
        #region CONTAR CAPA DE DADOS FILHAS

        /// <summary>
        /// Example: if unit A has 2 machines and is the Superior of unit B with 3, B gets 3 and A
        /// gets 5. Tipo 1 rows are neither counted nor updated. The recursion follows Superior
        /// links with UNION ALL, so the Superior chain must not loop back on itself.
        /// </summary>
        public static int ContarQtdeMaquinas()
        {
            try
            {
                // Recomputes ContagemFilhosMaquina for every non-task unit. DADOS gives each unit
                // its own direct machine count, with 0 when it has no machines. The recursive CTE
                // walks each row up through its Superior chain, carrying its count to each ancestor.
                // CONTAGEM sums the result per unit. Units with no CONTAGEM row are set to 0. The
                // return value is the number of rows updated, not a machine count.
                return db.Execute(
                        @"WITH 
DADOS AS(SELECT OID 'OID',EE.Superior 'SUPERIOR',CASE WHEN L.MAQUINAS IS NULL THEN 0 ELSE L.MAQUINAS end 'MAQUINAS' FROM UNIDADE EE 
LEFT JOIN (SELECT M.UNIDADE, COUNT(M.OID) 'MAQUINAS' FROM MAQUINA M GROUP BY M.UNIDADE ) L ON L.UNIDADE = EE.OID AND EE.TIPO != 1 
WHERE EE.TIPO != 1 ),
CTE AS ( SELECT D.OID, D.SUPERIOR, D.MAQUINAS FROM DADOS D INNER JOIN UNIDADE EE ON EE.OID = D.OID AND EE.TIPO != 1 WHERE EE.Tipo != 1
UNION ALL 
SELECT D.OID, D.SUPERIOR, C.MAQUINAS 'MAQUINAS' FROM DADOS D INNER JOIN CTE C ON D.OID = C.SUPERIOR),
CONTAGEM AS (SELECT C.SUPERIOR, EE.OID, EE.Descricao, SUM(C.MAQUINAS) 'QTDE' FROM CTE C INNER JOIN UNIDADE EE ON C.OID = EE.OID AND EE.TIPO != 1 
GROUP BY EE.OID, C.SUPERIOR, EE.DESCRICAO )

UPDATE UNIDADE SET ContagemFilhosMaquina = IFNULL((select QTDE from CONTAGEM where OID = UNIDADE.OID), 0) WHERE Tipo != 1");
            }
            catch (Exception e)
            {
                throw new Exception("Classe UnidadeRepository - metodo ContarQtdeMaquinas. Erro: " + e.Message);
            }
        }
        #endregion
        #endregion
    }
}
