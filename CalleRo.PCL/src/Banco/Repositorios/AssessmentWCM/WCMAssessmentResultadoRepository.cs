/*
 * Keeps a table of per-unit risk-class counts (ResultadoAssessmentUnidade) for WCM assessments.
 * The table is rebuilt rather than merged. InserirOuAtualizarSinc clears it and inserts the given
 * rows, whether they come from a sync batch or from InserirResultadoAssessment.
 * InserirResultadoAssessment computes the counts locally with a recursive SQL query.
 * RetornarResultadosUnidadeClasse reads the counts for one unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite.Net;

using CalleRo.Domain.Entidades;

namespace CalleRo.PCL.Banco.Repositorios.AssessmentWCM
{
    public static class WCMAssessmentResultadoRepository
    {
        #region Variaveis
        static SQLiteConnection db = ConexaoSQLite.db;
        #endregion

        public static void InserirOuAtualizarSinc(List<ResultadoAssessmentUnidade> Lista)
        {
            try
            {
                // A null or empty list returns before the DELETE, so the existing counts survive
                // an empty batch. Otherwise every row is deleted and all non-"D" rows are
                // reinserted, so "D" items simply do not come back.
                if (Lista == null || Lista.Count <= 0)
                    return;

                //Inserir / Atualizar
                List<ResultadoAssessmentUnidade> ListaInsertUpdate = Lista.Where(x => x.Acao != "D").ToList();

                //Deleta os registros Antigos sempre que um novo processo de sincronizar resultados assessments
                db.Execute("DELETE FROM ResultadoAssessmentUnidade");

                //Registrar TODOS novamente;
                db.InsertAll(ListaInsertUpdate);
                
                //Ignorar Deletar
            }
            catch (Exception ex)
            {
                throw new Exception("Método: InserirOuAtualizarSinc <br/> Classe: WCMAssessmentResultadoRepo <br/> " + ex.Message);
            }
        }

        public static List<ResultadoAssessmentUnidade> RetornarResultadosUnidadeClasse(Int32 Unidade)
        {
            try
            {
                // Returns every stored class count for the given unit; a unit with no rows yields
                // an empty list.
                return db.Table<CalleRo.Domain.Entidades.ResultadoAssessmentUnidade>().Where(x => x.Unidade == Unidade).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static void AtualizarPorID(ResultadoAssessmentUnidade Obj)
        {
            try
            {
                if (Obj == null)
                    return;
                // Placeholders bind by position, with OID last for the WHERE clause.
                db.Execute(
                    @"Update ResultadoAssessmentUnidade
                    set 
                    Unidade = ?, 
                    Classe = ?,
                    Qtde = ?,
                    MesAno = ?,
                    SYNC_DATE = ?, 
                    Acao = ?
                    where OID = ?", Obj.Unidade, Obj.Classe, Obj.Qtde, Obj.MesAno, Obj.SYNC_DATE, Obj.Acao, Obj.OID);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: AtualizarPorID <br/> Classe: WCMAssessmentResultadoRepo <br/> " + ex.Message);
            }
        }

        public static void DeletarPorID(List<ResultadoAssessmentUnidade> Lista)
        {
            try
            {
                if (Lista == null)
                    return;
                foreach (var Obj in Lista)
                    db.Execute("Delete from ResultadoAssessmentUnidade where OID = ?", Obj.OID);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: DeletarPorID <br/> Classe: WCMAssessmentResultadoRepo <br/> " + ex.Message);
            }
        }

        #region Métodos Padrões
        public static int UpdateAll(List<ResultadoAssessmentUnidade> list)
        {
            try
            {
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

        public static int InsertAll(List<ResultadoAssessmentUnidade> list)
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

        public static List<ResultadoAssessmentUnidade> Get()
        {
            return db.Table<ResultadoAssessmentUnidade>().ToList();
        }

        public static int Insert(ResultadoAssessmentUnidade entity)
        {
            return db.Insert(entity);
        }
        #endregion

        #region InserirAssessments
        /// <summary>
        /// Recomputes the counts from local data and replaces the table through
        /// InserirOuAtualizarSinc. If the query returns no rows, the old counts are kept.
        /// </summary>
        public static void InserirResultadoAssessment()
        {
            try
            {
                //PARA INSERIR LOCALMENTE
                InserirOuAtualizarSinc(db.Query<ResultadoAssessmentUnidade>(@"WITH CTE AS(
SELECT
TA.OID 'UNIDADE', 
TA.Superior 'SUPERIOR',
TA.Tipo 'Tipo', 
MR.OID 'CLASSE',
WCM.RiscoDepois 'Risco'
FROM WCMASSESSMENT WCM  
INNER JOIN MATRIZRISCO MR ON MR.OID = WCM.RISCODEPOIS 
INNER JOIN Unidade TA ON WCM.TAREFA = TA.OID and TA.Tipo = 1
WHERE WCM.Acao != 'D' AND TA.Acao != 'D'

UNION ALL

SELECT 
EE.OID 'UNIDADE',
EE.Superior 'SUPERIOR',
EE.Tipo,
C.CLASSE, 
C.Risco
FROM Unidade EE 
INNER JOIN CTE C ON C.SUPERIOR = EE.OID AND EE.Tipo != 1
WHERE EE.Acao != 'D')

SELECT 
Unidade 'Unidade', 
Tipo 'Tipo', 
Classe 'Classe', 
count(Risco) 'Qtde' 
FROM 
CTE
group by 
Unidade, 
Classe,
Risco"));
            }
            catch (Exception ex)
            {
                throw new Exception("Método: InserirResultadoAssessment <br/> Classe: WCMAssessmentResultadoAssessment <br/> " + ex.Message);
            }
        }
        #endregion
    }
}
