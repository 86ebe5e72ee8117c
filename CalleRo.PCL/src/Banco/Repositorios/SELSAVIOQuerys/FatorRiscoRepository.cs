/*
 * Recomputes one task unit's FatorRiscoPresente in place, as the weight ratio of its mappings with
 * Temporalidade = 1.
 */
using SQLite.Net;
using System;


namespace CalleRo.PCL.Banco.Repositorios.SELSAVIOQuerys
{
    public static class FatorRiscoRepository
    {
        static SQLiteConnection db = ConexaoSQLite.db;

        public static void AtualizarFatorRisco(int Tarefa)
        {
            try
            {

                // The subquery is SUM(Peso) / SUM(PesoAplicavel). With no matching mappings, or a
                // zero denominator, SQLite yields NULL and the column is set to NULL. Only the
                // Unidade row with this OID and tipo = 1 changes.
                string Script = @"update Unidade set FatorRiscoPresente = (select SUM(CR.Peso) / SUM(CR.PesoAplicavel) as 'FatorRiscoPresente' from Mapeamento MEI inner join ClassesRisco CR on Mei.ClasseRisco = CR.OID where Mei.Unidade = ? and MEI.Temporalidade = 1) where OID = ? and tipo = 1";

                // The same value is bound twice: once to Mei.Unidade in the subquery and once to
                // the outer OID filter.
                db.Execute(Script, Tarefa, Tarefa);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: AtualizarFatorRisco <br/> Classe: FatorRiscoRepository <br/> " + ex.Message);
            }
        }
    }
}
