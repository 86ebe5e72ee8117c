using CalleRo.Domain.Entidades;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalleRo.PCL.Banco.Repositorios.AssessmentWCM
{
    /// <summary>
    /// Static repository over the shared SQLite connection; every method reads or writes the
    /// VariavelRisco table directly, with no transaction around multi-row work.
    /// </summary>
    public static class VariavelRiscoWCMRepository
    {
        /// <summary>
        /// Captured once when the class is first used, so a connection replaced later in
        /// ConexaoSQLite is not seen here.
        /// </summary>
        private static SQLite.Net.SQLiteConnection db = ConexaoSQLite.db;

        /// <summary>
        /// Método que retorna lista de variavel risco wcm assessment
        /// </summary>
        /// <returns>Obj com lista de variavel risco wcm</returns>
        public static List<VariavelRisco> RetornarVariavelRiscoAssessment()
        {
            // Only rows whose Metodo equals the Assessment value of MetodosWCM are returned; other
            // methods' variables stay in the table but are filtered out.
            return db.Table<VariavelRisco>().Where(x => x.Metodo == (int)Domain.Enums.MetodosWCM.Assessment).ToList();
        }

        /// <summary>
        /// Método que retorna variável risco por id
        /// </summary>
        /// <param name="OID">Int com OID</param>
        /// <returns>Obj de variável risco</returns>
        public static VariavelRisco RetornarVariavelRiscoPorID(int OID)
        {
            // Returns null when no row has that OID; callers must check before use.
            return db.Table<VariavelRisco>().Where(x => x.OID == OID).FirstOrDefault();
        }

        /// <summary>
        /// Método que atualiza/insere/deleta dados que vêm do servidor
        /// </summary>
        /// <param name="Lista">Lista de variável risco</param>
        /// <returns>Void</returns>
        public static void InserirOuAtualizarSinc(List<VariavelRisco> Lista)
        {
            try
            {
                // A null list means nothing arrived from the server and the table is left
                // untouched; an empty list also changes nothing.
                if (Lista == null)
                    return;

                // Acao is matched exactly and case-sensitively: any value other than "IU" or "D"
                // (including null) is ignored by both lists.
                var listaInserirAtualizar = Lista.Where(x => x.Acao == "IU").ToList(); // Pego itens para inserir ou atualizar
                var listaDeletar = Lista.Where(x => x.Acao == "D").ToList(); // Pego itens para deletar

                // The whole table is loaded once so each incoming item is matched in memory
                // instead of one query per item.
                var listaRetorno = Get();

                // Fast path for an empty table: everything is bulk inserted, and the delete list
                // is skipped since there is nothing to remove.
                if (listaRetorno == null || listaRetorno.Count() <= 0) // Se não tenho dados no banco insiro
                    InsertAll(listaInserirAtualizar);
                else
                {
                    foreach (var Obj in listaInserirAtualizar)
                    {
                        // Matching is by OID only; if the incoming list holds the same OID twice,
                        // both copies are compared against the stale row loaded above, not against
                        // each other.
                        var objRetorno = listaRetorno.Where(x => x.OID == Obj.OID).FirstOrDefault(); // Carrego o objeto do banco

                        // Updates only when the server's SYNC_DATE is strictly newer, so an item
                        // with an equal date is not rewritten; the other two repositories compare
                        // with <= and rewrite on equal dates.
                        if (objRetorno != null)
                        {
                            // Se eu já existo no banco faço verificação de data para ver se necessito atualizar
                            if (objRetorno.SYNC_DATE < Obj.SYNC_DATE)
                                AtualizarPorID(Obj);
                        }
                        // Se não existo eu no banco insiro
                        else if (objRetorno == null)
                            Insert(Obj);
                    }

                    // Deletar itens do banco
                    DeletarPorID(listaDeletar);
                }
            }
            catch (Exception ex)
            {
                // The original exception is wrapped, keeping only its message text; its type and
                // stack trace are lost to the caller.
                throw new Exception("Método: InserirOuAtualizarSinc <br/> Classe: VariavelRiscoWCMrepository <br/> " + ex.Message);
            }
        }

        /// <summary>
        /// Método que atualiza variável risco por id
        /// </summary>
        /// <param name="Obj">Obj de variável risco</param>
        /// <returns>Void</returns>
        public static void AtualizarPorID(VariavelRisco Obj)
        {
            try
            {
                if (Obj == null)
                    return;

                // Every column except OID is overwritten from Obj, so a null field in the incoming
                // object clears the stored value.
                string sql = "Update VariavelRisco set Descricao_enUS = ?, Descricao_ptBR = ?, Descricao_esES = ?, Descricao_itIT = ?, Descricao_skSK = ?, Descricao_ruRU = ?, Descricao_zhHans = ?, SYNC_DATE = ?, Tipo = ?, Acao = ?, Metodo = ? where OID = ?";
                // Parameter order must match the ? placeholders one to one; adding a column means
                // changing both the SQL and this argument list together.
                db.Execute(sql, Obj.Descricao_enUS, Obj.Descricao_ptBR, Obj.Descricao_esES, Obj.Descricao_itIT, Obj.Descricao_skSK, Obj.Descricao_ruRU, Obj.Descricao_zhHans, Obj.SYNC_DATE, Obj.Tipo, Obj.Acao, Obj.Metodo, Obj.OID);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: InserirOuAtualizarSinc <br/> Classe: AtualizarPorID <br/> " + ex.Message);
            }
        }

        /// <summary>
        /// Método que deleta variável risco por id
        /// </summary>
        /// <param name="Lista">Obj de variável risco</param>
        /// <returns>Void</returns>
        public static void DeletarPorID(List<VariavelRisco> Lista)
        {
            try
            {
                if (Lista == null)
                    return;

                // One DELETE per item; an OID not present in the table simply affects zero rows
                // without error.
                foreach (var obj in Lista)
                {
                    string sql = "Delete from VariavelRisco where OID = ?";
                    db.Execute(sql, obj.OID);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Método: DeletarPorID <br/> Classe: AtualizarPorID <br/> " + ex.Message);
            }
        }

        /// <summary>
        /// Método que atualiza todas as Variáveis Risco de uma lista
        /// </summary>
        /// <param name="list">Lista com Variáveis Risco</param>
        /// <returns>Int com a quantidade de registros afetados</returns>
        public static int UpdateAll(List<VariavelRisco> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                    return 0;

                // The true argument asks SQLite.Net to run the whole batch inside one transaction.
                return db.UpdateAll(list, true);
            }
            catch (Exception e)
            {
                throw new Exception("Método: UpdateAll <br/> Classe: Repository <br/> " + e.Message);
            }
        }

        /// <summary>
        /// Método que insere todas as Variáveis Risco de uma lista
        /// </summary>
        /// <param name="list">Lista com Variáveis Risco</param>
        /// <returns>Int com a quantidade de registros inseridos</returns>
        public static int InsertAll(List<VariavelRisco> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                    return 0;

                // Runs the batch in one transaction, so a failing row (for example a duplicate
                // OID) rolls back the entire list.
                return db.InsertAll(list, true);
            }
            catch (Exception e)
            {
                throw new Exception("Método: InsertAll <br/> Classe: Repository <br/> " + e.Message);
            }
        }

        /// <summary>
        /// Método que retorna uma Lista de objetos
        /// </summary>
        /// <returns>Lista de Variáveis Risco</returns>
        public static List<VariavelRisco> Get()
        {
            return db.Table<VariavelRisco>().ToList();
        }

        /// <summary>
        /// Método que insere Variável Risco no banco
        /// </summary>
        /// <param name="entity">Obj de Variável Risco</param>
        /// <returns>Int com a quantidade de registros inseridos</returns>
        public static int Insert(VariavelRisco entity)
        {
            // Throws if a row with the same primary key already exists, which the sync loop avoids
            // by inserting only unmatched OIDs.
            return db.Insert(entity);
        }

    }
}
