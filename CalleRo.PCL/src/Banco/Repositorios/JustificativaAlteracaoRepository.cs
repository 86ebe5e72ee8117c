/*
 * Keeps the local SQLite table of change justifications through the connection read from
 * ConexaoSQLite.db when the type is first used. GetJustificativasForPost picks rows marked
 * NovoOuAtualizado for upload, and MarcaEnviados then sets each of those rows to Processado. A
 * separate path sets all rows of one Mapeamento and Avaliacao to Enviado with raw SQL.
 * MarcaEnviados, InsertAll and DeletarJustificativaClonagem rethrow any failure as a new Exception
 * whose message names the method and class, followed by the original message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalleRo.Domain.Entidades;
using CalleRo.Domain.Enums;
using SQLite.Net;

namespace CalleRo.PCL.Banco.Repositorios
{
    public static class JustificativaAlteracaoRepository
    {
        static SQLiteConnection db = ConexaoSQLite.db;

        /// <summary>
        /// Rows still waiting for upload, picked by StatusRegistro.NovoOuAtualizado.
        /// </summary>
        public static List<JustificativaAlteracao> GetJustificativasForPost()
        {
            return db.Table<JustificativaAlteracao>().Where(ja => ja.StatusRegistro == StatusRegistro.NovoOuAtualizado).ToList();
        }

        /// <summary>
        /// The status is set on the passed objects themselves, and each row is written in its own
        /// Update call, so if the loop throws partway, the earlier rows stay Processado. An empty
        /// list writes nothing.
        /// </summary>
        public static void MarcaEnviados(List<JustificativaAlteracao> JustificativasAlteracao)
        {
            try
            {
                if (JustificativasAlteracao == null)
                    return;

                foreach (var justif in JustificativasAlteracao)
                {
                    justif.StatusRegistro = StatusRegistro.Processado;
                    Update(justif);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Método: MarcaEnviados <br/> Classe: JustificativaAlteracaoRepository <br/> " + ex.Message);
            }

        }

        public static void UpdateStatusRegistroJustificativaPorAvaliacao(string Avaliacao, string Mapeamento)
        {
            // The placeholders are filled in the order status, Mapeamento, Avaliacao, which is the
            // reverse of this method's argument order. The method returns nothing, so the number
            // of changed rows is dropped.
            db.Execute("Update JustificativaAlteracao set StatusRegistro = ? where Mapeamento = ? and Avaliacao = ?", StatusRegistro.Enviado, Mapeamento, Avaliacao);
        }

        public static int Update(JustificativaAlteracao entity)
        {
            return db.Update(entity);
        }

        public static int Insert(JustificativaAlteracao entity)
        {
            return db.Insert(entity);
        }

        #region Métodos CRUD
        /// <summary>
        /// Obtém as justificativas de alteração.
        /// </summary>
        /// <returns>As justificativas de alteração.</returns>
        public static List<JustificativaAlteracao> Get()
        {
            return db.Table<JustificativaAlteracao>().ToList();
        }


        /// <summary>
        /// Insere a lista de justificativas de alteração.
        /// </summary>
        /// <param name="list">Lista de justificativas de alteração.</param>
        public static int InsertAll(List<JustificativaAlteracao> list)
        {
            try
            {
                // A null or empty list returns 0 without calling the database.
                if (list == null || list.Count == 0)
                    return 0;

                return db.InsertAll(list);

            }
            catch (Exception ex)
            {

                throw new Exception("Método: InsertAll <br/> Classe: JustificativaAlteracaoRepository <br/> " + ex.Message);
            }
        }
        #endregion Métodos CRUD
        public static int DeletarJustificativaClonagem(string MobileIDMap)
        {
            try
            {
                // Only rows for this Mapeamento that have ClonarEvidencias set are removed. The
                // return value is the number of deleted rows.
                return db.Execute("Delete from JustificativaAlteracao where Mapeamento = ? and ClonarEvidencias is not null", MobileIDMap);
            }
            catch (Exception ex)
            {

                throw new Exception("Método: DeletarJustificativaClonagem <br/> Classe: JustificativaAlteracaoRepository <br/> " + ex.Message);
            }
        }
    }
}
