/*
 * Synchronises the local Perigo table with a batch received during sync. InserirOuAtualizarSinc
 * separates the rows marked for deletion from the rest and reads all local rows through Get. It
 * then either bulk-inserts into an empty table or updates, inserts and deletes item by item. All
 * of these steps run on the shared connection in db.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite.Net;

using CalleRo.Domain.Entidades;
using CalleRo.Domain.Enums;

namespace CalleRo.PCL.Banco.Repositorios.AssessmentWCM
{
    public static class PerigosWCMRepository
    {
        #region Variaveis
        static SQLiteConnection db = ConexaoSQLite.db;
        #endregion

        public static void InserirOuAtualizarSinc(List<Perigo> Lista)
        {
            try
            {
                if (Lista == null)
                    return;

                //Inserir / Atualizar
                List<Perigo> ListaInsertUpdate = Lista.Where(x => x.Acao != "D").ToList();

                //Deletar
                List<Perigo> ListaDelete = Lista.Where(x => x.Acao == "D").ToList();

                // The insert/update list above takes every Acao other than "D", including a null
                // value, so unknown flags are upserted rather than dropped.
                List<Perigo> ListaSelect = Get();

                // An empty local table takes the bulk path, where the delete list is not applied.
                if (ListaSelect == null || ListaSelect.Count() <= 0)
                    InsertAll(ListaInsertUpdate);
                else
                {
                    foreach (var P in ListaInsertUpdate)
                    {
                        Perigo ExisteOIDInLista = ListaSelect.Where(x => x.OID == P.OID).FirstOrDefault();

                        // SYNC_DATE values are compared as stored, down to sub-second precision.
                        // For example, local 10:00:05.200 against incoming 10:00:05.100 keeps the
                        // local row, while equal dates lead to an update.
                        if (ExisteOIDInLista != null && ExisteOIDInLista.SYNC_DATE <= P.SYNC_DATE)
                            AtualizarPorID(P);
                        else if(ExisteOIDInLista == null)
                            Insert(P);
                    }
                    DeletarPorID(ListaDelete);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Método: InserirOuAtualizarSinc <br/> Classe: PerigosWCMRepository <br/> " + ex.Message);
            }
        }
        
        public static void AtualizarPorID(Perigo Obj)
        {
            try
            {
                if (Obj == null)
                    return;
                // Placeholders bind by position, so the argument order must match the column list,
                // with OID last for the WHERE clause.
                db.Execute("Update Perigo set Sequencia = ?, Codigo = ?, Descricao_enUS = ?, Descricao_ptBR = ?, Descricao_esES = ?, Descricao_itIT = ?, Descricao_skSK = ?, Descricao_ruRU = ?, Descricao_zhHans = ?, SYNC_DATE = ?, URLImagem = ?, Categoria = ?, Acao = ?,DiretorioImagem = ? where OID = ?",
                    Obj.Sequencia, Obj.Codigo, Obj.Descricao_enUS, Obj.Descricao_ptBR, Obj.Descricao_esES, Obj.Descricao_itIT, Obj.Descricao_skSK, Obj.Descricao_ruRU, Obj.Descricao_zhHans, Obj.SYNC_DATE, Obj.URLImagem, Obj.Categoria, Obj.Acao, Obj.DiretorioImagem, Obj.OID);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: AtuaizarPorID <br/> Classe: PerigosWCMRepository <br/> " + ex.Message);
            }
        }

        public static void DeletarPorID(List<Perigo> Lista)
        {
            try
            {
                if (Lista == null)
                    return;

                // Each row is deleted by OID with one statement per row, so an OID with no local
                // row changes nothing.
                foreach (var Obj in Lista)
                    db.Execute("Delete from Perigo where OID = ?", Obj.OID);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: DeletarPorID <br/> Classe: PerigosWCMRepository <br/> " + ex.Message);
            }
        }


        #region Métodos Padrões
        public static int UpdateAll(List<Perigo> list)
        {
            try
            {
                // Returns 0 for a null or empty list before reaching the connection.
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

        public static int InsertAll(List<Perigo> list)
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

        public static List<Perigo> Get()
        {
            // Returns every local Perigo row; the sync method matches incoming items against this
            // snapshot.
            return db.Table<Perigo>().ToList();
        }

        public static int Insert(Perigo entity)
        {
            return db.Insert(entity);
        }
        #endregion
    }
}
