using CalleRo.Domain.Entidades;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalleRo.PCL.Banco.Repositorios.AssessmentWCM
{
    /// <summary>
    /// Static repository for prediction reasons, kept in step with the server by the same
    /// insert/update/delete rules as the options table.
    /// </summary>
    public static class MotivosWCMRepository
    {
        private static SQLite.Net.SQLiteConnection db = ConexaoSQLite.db;

        /// <summary>
        /// Método que atualiza/insere/deleta dados que vêm do servidor
        /// </summary>
        /// <param name="Lista">Lista de motivo wcm</param>
        /// <returns>Void</returns>
        public static void InserirOuAtualizarSinc(List<MotivoPrediction> Lista)
        {
            try
            {
                if (Lista == null)
                    return;

                // Acao is matched exactly; items with any other value are neither saved nor
                // deleted.
                var listaInserirAtualizar = Lista.Where(x => x.Acao == "IU").ToList(); // Pego itens para inserir ou atualizar
                var listaDeletar = Lista.Where(x => x.Acao == "D").ToList(); // Pego itens para deletar

                var listaRetorno = Get();

                // An empty table takes the bulk insert path and ignores the delete list.
                if (listaRetorno == null || listaRetorno.Count() <= 0) // Se não tenho dados no banco insiro
                    InsertAll(listaInserirAtualizar);
                else
                {
                    foreach (var Obj in listaInserirAtualizar)
                    {
                        var objRetorno = listaRetorno.Where(x => x.OID == Obj.OID).FirstOrDefault(); // Carrego o objeto do banco

                        DateTime DataCorteLocalMenos;
                        // The format-and-parse round trip truncates both dates to whole seconds
                        // before they are compared.
                        DateTime DataCorteLocal = DateTime.Parse(Obj.SYNC_DATE.ToString("G"));
                        DataCorteLocalMenos = DataCorteLocal.ToUniversalTime();

                        DateTime DataCorteRelatorioMenos = default(DateTime);

                        if (objRetorno != null)
                        {
                            DateTime DataCorteRelatorio;
                            DataCorteRelatorio = DateTime.Parse(objRetorno.SYNC_DATE.ToString("G"));
                            DataCorteRelatorioMenos = DataCorteRelatorio.ToUniversalTime();
                        }

                        // Equal dates still cause a rewrite; only a stored date strictly newer
                        // than the server's skips the update.
                        if (objRetorno != null && DataCorteRelatorioMenos <= DataCorteLocalMenos)
                            AtualizarPorID(Obj);
                        else if (objRetorno == null)
                            Insert(Obj);
                    }

                    // Deletar itens do banco
                    DeletarPorID(listaDeletar);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Método: InserirOuAtualizarSinc <br/> Classe: MotivosWCMRepository <br/> " + ex.Message);
            }
        }

        /// <summary>
        /// Método que atualiza motivo wcm por id
        /// </summary>
        /// <param name="Obj">Obj de motivo wcm</param>
        /// <returns>Void</returns>
        public static void AtualizarPorID(MotivoPrediction Obj)
        {
            try
            {
                if (Obj == null)
                    return;

                // All text columns, SYNC_DATE and Acao are overwritten; null fields in Obj clear
                // the stored values.
                string sql = "Update MotivoPrediction set Descricao_enUS = ?, Descricao_ptBR = ?, Descricao_esES = ?, Descricao_itIT = ?," +
                    " Descricao_skSK = ?, Descricao_ruRU = ?, Descricao_zhHans = ?, SYNC_DATE = ?, Acao = ? where OID = ?";

                db.Execute(sql, Obj.Descricao_enUS, Obj.Descricao_ptBR, Obj.Descricao_esES, Obj.Descricao_itIT, Obj.Descricao_skSK, Obj.Descricao_ruRU,
                    Obj.Descricao_zhHans, Obj.SYNC_DATE, Obj.Acao, Obj.OID);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: AtualizarPorID <br/> Classe: MotivosWCMRepository <br/> " + ex.Message);
            }
        }

        /// <summary>
        /// Método que deleta motivo wcm por id
        /// </summary>
        /// <param name="Lista">Obj de motivo wcm</param>
        /// <returns>Void</returns>
        public static void DeletarPorID(List<MotivoPrediction> Lista)
        {
            try
            {
                if (Lista == null)
                    return;

                // Deletes one row per item by OID; OIDs no longer in the table are a no-op.
                foreach (var obj in Lista)
                {
                    string sql = "Delete from MotivoPrediction where OID = ?";
                    db.Execute(sql, obj.OID);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Método: DeletarPorID <br/> Classe: MotivosWCMRepository <br/> " + ex.Message);
            }
        }

        /// <summary>
        /// Método que atualiza todos os motivos WCM de uma lista
        /// </summary>
        /// <param name="list">Lista com motivos WCM</param>
        /// <returns>Int com a quantidade de registros afetados</returns>
        public static int UpdateAll(List<MotivoPrediction> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                    return 0;

                return db.UpdateAll(list, true);
            }
            catch (Exception e)
            {
                throw new Exception("Método: UpdateAll <br/> Classe: Repository <br/> " + e.Message);
            }
        }

        /// <summary>
        /// Método que insere todos os motivos WCM de uma lista
        /// </summary>
        /// <param name="list">Lista com motivos WCM</param>
        /// <returns>Int com a quantidade de registros inseridos</returns>
        public static int InsertAll(List<MotivoPrediction> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                    return 0;

                // The whole list is inserted in one transaction and fails as a unit on any key
                // conflict.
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
        /// <returns>Lista de motivos WCM</returns>
        public static List<MotivoPrediction> Get()
        {
            return db.Table<MotivoPrediction>().ToList();
        }

        /// <summary>
        /// Método que insere motivos wcm no banco
        /// </summary>
        /// <param name="entity">Obj de motivo wcm</param>
        /// <returns>Int com a quantidade de registros inseridos</returns>
        public static int Insert(MotivoPrediction entity)
        {
            // Fails on a duplicate OID; the sync loop only calls this for OIDs not found in the
            // loaded table.
            return db.Insert(entity);
        }

    }
}
