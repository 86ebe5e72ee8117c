using CalleRo.Domain.Entidades;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalleRo.PCL.Banco.Repositorios.AssessmentWCM
{
    /// <summary>
    /// Static repository for the answer options of a risk variable, sharing the same SQLite
    /// connection as the other repositories.
    /// </summary>
    public static class OpcaoVariavelRiscoRepository
    {
        private static SQLite.Net.SQLiteConnection db = ConexaoSQLite.db;

        /// <summary>
        /// Método que retorna as opções de acordo com a categoria
        /// </summary>
        /// <returns>Lista de Opção de Risco</returns>
        public static List<OpcaoVariavelRisco> RetornarOpcaoPorCategoria(int IDCategoria)
        {
            // The parameter is compared to the Variavel column, so it takes the owning variable's
            // id.
            return db.Table<OpcaoVariavelRisco>().Where(X => X.Variavel == IDCategoria).ToList();
        }

        /// <summary>
        /// Método que retorna opção de risco por ID
        /// </summary>
        /// <param name="OID">ID da opção de risco</param>
        /// <param name="OIDWCMAssessmentOpcao">ID do assessment opção</param>
        /// <param name="OIDServidorAssessment">ID do servidor</param>
        /// <param name="Mobile">Mobile</param>
        /// <returns>Opção de Risco</returns>
        public static OpcaoVariavelRisco RetornarOpcaoPorOID(int OID, int OIDWCMAssessmentOpcao, int OIDServidorAssessment, string Mobile)
        {
            // Reads the stored option, then stamps assessment-specific ids onto it before handing
            // it to the caller.
            var Obj = db.Table<OpcaoVariavelRisco>().Where(X => X.OID == OID).FirstOrDefault();

            // An unknown OID yields a blank option rather than null, so callers always get an
            // object to fill in.
            Obj = Obj == null ? new OpcaoVariavelRisco() : Obj;
            Obj.OIDAssessmentOpcao = OIDWCMAssessmentOpcao; // Id para saber qual id do assessment que será salvo o load
            // Without a Mobile id a fresh Guid is generated, so every call with an empty Mobile
            // creates a new, distinct offline id.
            Obj.MobileIDAssessment = string.IsNullOrEmpty(Mobile) ? Guid.NewGuid().ToString() : Mobile; // Id para salvar o WCM de forma off-line
            Obj.OIDServidorAssessment = OIDServidorAssessment; // Id para salvar o WCM de forma off-line

            return Obj;
        }

        /// <summary>
        /// Método que retorna opção de risco por ID
        /// </summary>
        /// <param name="OID">ID da opção de risco</param>
        /// <returns>Opção de Risco</returns>
        public static OpcaoVariavelRisco RetornarOpcaoPorID(int OID)
        {
            // Plain lookup without the assessment stamping done above; returns null when the OID
            // is absent.
            var Obj = db.Table<OpcaoVariavelRisco>().Where(X => X.OID == OID).FirstOrDefault();

            return Obj;
        }

        /// <summary>
        /// Método que atualiza/insere/deleta dados que vêm do servidor
        /// </summary>
        /// <param name="Lista">Lista de Opções de Variáveis de Risco</param>
        /// <returns>Void</returns>
        public static void InserirOuAtualizarSinc(List<OpcaoVariavelRisco> Lista)
        {
            try
            {
                if (Lista == null)
                    return;

                // Only exact "IU" and "D" values are acted on; other Acao values are dropped
                // silently.
                var listaInserirAtualizar = Lista.Where(x => x.Acao == "IU").ToList(); // Pego itens para inserir ou atualizar
                var listaDeletar = Lista.Where(x => x.Acao == "D").ToList(); // Pego itens para deletar

                var listaRetorno = Get();

                // With an empty table everything is bulk inserted and the delete list is not
                // applied.
                if (listaRetorno == null || listaRetorno.Count() <= 0) // Se não tenho dados no banco insiro
                    InsertAll(listaInserirAtualizar);
                else
                {
                    foreach (var Obj in listaInserirAtualizar)
                    {
                        var objRetorno = listaRetorno.Where(x => x.OID == Obj.OID).FirstOrDefault(); // Carrego o objeto do banco

                        DateTime DataCorteLocalMenos;
                        // The date goes to text with the current culture's "G" format and is
                        // parsed back, which drops sub-second precision: 10:15:30.900 becomes
                        // 10:15:30.
                        DateTime DataCorteLocal = DateTime.Parse(Obj.SYNC_DATE.ToString("G"));
                        // Both dates pass through the same conversion, so the comparison below
                        // stays consistent.
                        DataCorteLocalMenos = DataCorteLocal.ToUniversalTime();

                        DateTime DataCorteRelatorioMenos = default(DateTime);

                        if (objRetorno != null)
                        {
                            DateTime DataCorteRelatorio;
                            DataCorteRelatorio = DateTime.Parse(objRetorno.SYNC_DATE.ToString("G"));
                            DataCorteRelatorioMenos = DataCorteRelatorio.ToUniversalTime();
                        }

                        // Uses <=, so an item whose date equals the stored one is still rewritten;
                        // only strictly older server data is skipped.
                        if (objRetorno != null && DataCorteRelatorioMenos <= DataCorteLocalMenos)
                            AtualizarPorID(Obj);
                        else if (objRetorno == null)
                            Insert(Obj);
                    }

                    // Deletes run after inserts and updates, so an OID listed as both "IU" and "D"
                    // ends up removed.
                    DeletarPorID(listaDeletar);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Método: InserirOuAtualizarSinc <br/> Classe: OpcaoVariavelRiscoRepositoy <br/> " + ex.Message);
            }
        }

        /// <summary>
        /// Método que atualiza opção de risco por id
        /// </summary>
        /// <param name="Obj">Obj de opção de risco</param>
        /// <returns>Void</returns>
        public static void AtualizarPorID(OpcaoVariavelRisco Obj)
        {
            try
            {
                if (Obj == null)
                    return;

                // Overwrites texts, criteria, weight and colours, but leaves the Variavel link
                // unchanged; moving an option to another variable is not applied by this update.
                string sql = "Update OpcaoVariavelRisco set Descricao_enUS = ?, Descricao_ptBR = ?, Descricao_esES = ?, Descricao_itIT = ?," +
                    " Descricao_skSK = ?, Descricao_ruRU = ?, Descricao_zhHans = ?, Criterio_enUS = ?, Criterio_ptBR = ?, Criterio_esES = ?, Criterio_itIT = ?," +
                    " Criterio_skSK = ?, Criterio_ruRU = ?, Criterio_zhHans = ?, SYNC_DATE = ?, Acao = ?, Peso = ?, CorFundo = ?, CorTexto = ? where OID = ?";

                // Argument order must follow the placeholders exactly, with OID last for the WHERE
                // clause.
                db.Execute(sql, Obj.Descricao_enUS, Obj.Descricao_ptBR, Obj.Descricao_esES, Obj.Descricao_itIT, Obj.Descricao_skSK, Obj.Descricao_ruRU,
                    Obj.Descricao_zhHans, Obj.Criterio_enUS, Obj.Criterio_ptBR, Obj.Criterio_esES, Obj.Criterio_itIT, Obj.Criterio_skSK, Obj.Criterio_ruRU,
                    Obj.Criterio_zhHans, Obj.SYNC_DATE, Obj.Acao, Obj.Peso, Obj.CorFundo, Obj.CorTexto, Obj.OID);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: AtualizarPorID <br/> Classe: OpcaoVariavelRiscoRepositoy <br/> " + ex.Message);
            }
        }

        /// <summary>
        /// Método que deleta opcao wcm por id
        /// </summary>
        /// <param name="Lista">Obj de opcao wcm</param>
        /// <returns>Void</returns>
        public static void DeletarPorID(List<OpcaoVariavelRisco> Lista)
        {
            try
            {
                if (Lista == null)
                    return;

                foreach (var obj in Lista)
                {
                    string sql = "Delete from OpcaoVariavelRisco where OID = ?";
                    db.Execute(sql, obj.OID);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Método: DeletarPorID <br/> Classe: OpcaoVariavelRiscoRepositoy <br/> " + ex.Message);
            }
        }

        /// <summary>
        /// Método que atualiza todas as Opcoes de Variaveis Risco uma lista
        /// </summary>
        /// <param name="list">Lista com Opcoes de Variaveis Risco</param>
        /// <returns>Int com a quantidade de registros afetados</returns>
        public static int UpdateAll(List<OpcaoVariavelRisco> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                    return 0;

                // Runs inside one transaction, so the batch is applied all or nothing.
                return db.UpdateAll(list, true);
            }
            catch (Exception e)
            {
                throw new Exception("Método: UpdateAll <br/> Classe: Repository <br/> " + e.Message);
            }
        }

        /// <summary>
        /// Método que insere todas as Opcoes de Variaveis Risco de uma lista
        /// </summary>
        /// <param name="list">Lista com Opcoes de Variaveis Risco</param>
        /// <returns>Int com a quantidade de registros inseridos</returns>
        public static int InsertAll(List<OpcaoVariavelRisco> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                    return 0;

                // One transaction for the whole list; a single conflicting key rolls back every
                // insert.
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
        /// <returns>Lista de Opcoes de Variaveis Risco</returns>
        public static List<OpcaoVariavelRisco> Get()
        {
            return db.Table<OpcaoVariavelRisco>().ToList();
        }

        /// <summary>
        /// Método que insere Opcao de Variavel Risco no banco
        /// </summary>
        /// <param name="entity">Obj de Opcao de Variavel Risco</param>
        /// <returns>Int com a quantidade de registros inseridos</returns>
        public static int Insert(OpcaoVariavelRisco entity)
        {
            return db.Insert(entity);
        }
    }
}
