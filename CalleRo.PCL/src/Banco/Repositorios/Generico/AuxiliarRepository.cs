/*
 * Creates and drops the app's SQLite tables, one per domain entity, through the connection taken
 * from ConexaoSQLite. CreateTables covers 54 entity types and DropTables 52 of them, leaving
 * ClasseExposicao and MedicaoQuanti in place; DropTables also resets App.UltimaSync.
 * CreateTablesParte and DropTablesParte work on a matching 50-type subset that omits Variaveis,
 * ControleConfiguracao, ClasseExposicao and MedicaoQuanti, so running the Parte drop and then the
 * Parte create rebuilds exactly what it emptied while those four tables keep their rows. None of
 * the methods uses a transaction, so a failure midway leaves every earlier create or drop in
 * effect.
 */
using System;
using SQLite.Net;
using CalleRo.Domain.Entidades;
using CalleRo.Domain.Entidades.LOTOS;
using CalleRo.Domain.Entidades.Quantitativo;

namespace CalleRo.PCL.Banco.Repositorios.Generico
{
    public static class AuxiliarRepository
    {
        /// <summary>
        /// Read once when the class is first used: if ConexaoSQLite.db is later set to a new
        /// connection, this field still holds the old one.
        /// </summary>
        static SQLiteConnection db = ConexaoSQLite.db;

        #region METODOS        
        /// <summary>
        /// Creates every table this class knows, including the four the Parte methods leave out.
        /// SQLite.Net's CreateTable creates a missing table and leaves an existing one with its
        /// rows, adding any newly mapped columns, so calling this on a populated database keeps its
        /// data.
        /// </summary>
        public static void CreateTables()
        {
            try
            {
                // Each call runs on its own, so if one throws, the tables above it already exist
                // and those below it are not created.
                db.CreateTable<Energia>();
                db.CreateTable<CondicoesPerigosa>();
                db.CreateTable<CondicoesOperacao>();
                db.CreateTable<Ambiente>();
                db.CreateTable<Agente>();
                db.CreateTable<EventosIndesejado>();
                db.CreateTable<LesoesDano>();
                db.CreateTable<CategoriasControle>();
                db.CreateTable<EficaciasControle>();
                db.CreateTable<QualidadesControle>();
                db.CreateTable<ConscienciasPerigo>();
                db.CreateTable<Abrangencia>();
                db.CreateTable<TemposExposicao>();
                db.CreateTable<Consequencia>();
                db.CreateTable<PessoasExposta>();
                db.CreateTable<Probabilidade>();
                db.CreateTable<Severidade>();
                db.CreateTable<ClassesRisco>();
                db.CreateTable<Unidade>();
                db.CreateTable<Controle>();
                db.CreateTable<Dominio>();
                db.CreateTable<Mapeamento>();
                db.CreateTable<MedidaControle>();
                // Variaveis and ControleConfiguracao are created by CreateTables but not by
                // CreateTablesParte.
                db.CreateTable<Variaveis>();
                db.CreateTable<ControleConfiguracao>();
                db.CreateTable<OrigensPerigo>();
                db.CreateTable<IntensidadesExposicao>();
                db.CreateTable<JustificativaAlteracao>();
                db.CreateTable<Incidencia>();
                db.CreateTable<Temporalidade>();
                db.CreateTable<TiposExposicao>();
                db.CreateTable<TarefaCaracterizacao>();
                db.CreateTable<ResultadoMapeamentoUnidade>();
                db.CreateTable<CategoriaEventoIndesejado>();
                db.CreateTable<Perigo>();
                db.CreateTable<MatrizRisco>();
                db.CreateTable<VariavelRisco>();
                db.CreateTable<OpcaoVariavelRisco>();
                db.CreateTable<MotivoPrediction>();
                db.CreateTable<WCMAssessment>();
                db.CreateTable<WCMVariavelAssessment>();
                db.CreateTable<ControleTarefaAssessment>();
                db.CreateTable<TarefaWCM>();
                db.CreateTable<ResultadoAssessmentUnidade>();
                db.CreateTable<LOTO>();
                db.CreateTable<LOTOAuxiliar>();
                db.CreateTable<BloqueioLOTO>();
                db.CreateTable<Maquina>();
                db.CreateTable<EnergiaLOTO>();
                db.CreateTable<LogErroSincronismo>();
                db.CreateTable<Log>();
                db.CreateTable<UnidadeSequencia>();
                // ClasseExposicao and MedicaoQuanti are created only here; neither DropTables nor
                // DropTablesParte drops them, so their rows survive every reset in this class.
                db.CreateTable<ClasseExposicao>();
                db.CreateTable<MedicaoQuanti>();
            }
            catch (Exception ex)
            {
                // Rewraps any failure as a plain Exception whose message is the method and class
                // names, separated by <br/>, followed by the original message; the original
                // exception type, stack trace and inner exception are not carried over, so callers
                // can only catch Exception and read Message.
                throw new Exception("Método: CreateTables <br/> Classe: AuxiliarRepository <br/> " + ex.Message);
            }
        }
        
        /// <summary>
        /// Drops the full set except ClasseExposicao and MedicaoQuanti, and recreates nothing, so
        /// CreateTables must run before these entities are queried again; running only
        /// CreateTablesParte afterwards leaves Variaveis and ControleConfiguracao missing.
        /// </summary>
        public static void DropTables()
        {
            try
            {

                // Set before any drop, so App.UltimaSync already holds this value even if a later
                // drop throws; DropTablesParte does not touch it.
                App.UltimaSync = new DateTime(1900, 01, 01, 00, 00, 00);

                // Each drop takes effect at once; on a failure the tables above it are gone and
                // those below it still exist.
                db.DropTable<Energia>();
                db.DropTable<CondicoesPerigosa>();
                db.DropTable<CondicoesOperacao>();
                db.DropTable<Ambiente>();
                db.DropTable<Agente>();
                db.DropTable<EventosIndesejado>();
                db.DropTable<LesoesDano>();
                db.DropTable<CategoriasControle>();
                db.DropTable<EficaciasControle>();
                db.DropTable<QualidadesControle>();
                db.DropTable<ConscienciasPerigo>();
                db.DropTable<Abrangencia>();
                db.DropTable<TemposExposicao>();
                db.DropTable<Consequencia>();
                db.DropTable<PessoasExposta>();
                db.DropTable<Probabilidade>();
                db.DropTable<Severidade>();
                db.DropTable<ClassesRisco>();
                db.DropTable<Unidade>();
                db.DropTable<Controle>();
                db.DropTable<Dominio>();
                db.DropTable<Mapeamento>();
                db.DropTable<MedidaControle>();
                db.DropTable<Variaveis>();
                db.DropTable<ControleConfiguracao>();
                db.DropTable<OrigensPerigo>();
                db.DropTable<IntensidadesExposicao>();
                db.DropTable<JustificativaAlteracao>();
                db.DropTable<Incidencia>();
                db.DropTable<Temporalidade>();
                db.DropTable<TiposExposicao>();
                db.DropTable<TarefaCaracterizacao>();
                db.DropTable<ResultadoMapeamentoUnidade>();
                db.DropTable<CategoriaEventoIndesejado>();
                db.DropTable<Perigo>();
                db.DropTable<MatrizRisco>();
                db.DropTable<VariavelRisco>();
                db.DropTable<OpcaoVariavelRisco>();
                db.DropTable<MotivoPrediction>();
                db.DropTable<WCMAssessment>();
                db.DropTable<WCMVariavelAssessment>();
                db.DropTable<ControleTarefaAssessment>();
                db.DropTable<TarefaWCM>();
                db.DropTable<ResultadoAssessmentUnidade>();
                db.DropTable<LOTO>();
                db.DropTable<LOTOAuxiliar>();
                db.DropTable<BloqueioLOTO>();
                db.DropTable<Maquina>();
                db.DropTable<EnergiaLOTO>();
                db.DropTable<LogErroSincronismo>();
                db.DropTable<Log>();
                db.DropTable<UnidadeSequencia>();
            }
            catch (Exception ex)
            {
                // Same rewrapping as in CreateTables; the App.UltimaSync reset is not undone.
                throw new Exception("Método: DropTables <br/> Classe: AuxiliarRepository <br/> " + ex.Message);
            }
        }

        /// <summary>
        /// Creates the 50-table subset: compared with CreateTables it leaves out Variaveis,
        /// ControleConfiguracao, ClasseExposicao and MedicaoQuanti, and creates LogErroSincronismo
        /// and Log before the LOTO tables rather than after them. Existing tables keep their rows.
        /// </summary>
        public static void CreateTablesParte()
        {
            try
            {
                db.CreateTable<Energia>();
                db.CreateTable<CondicoesPerigosa>();
                db.CreateTable<CondicoesOperacao>();
                db.CreateTable<Ambiente>();
                db.CreateTable<Agente>();
                db.CreateTable<EventosIndesejado>();
                db.CreateTable<LesoesDano>();
                db.CreateTable<CategoriasControle>();
                db.CreateTable<EficaciasControle>();
                db.CreateTable<QualidadesControle>();
                db.CreateTable<ConscienciasPerigo>();
                db.CreateTable<Abrangencia>();
                db.CreateTable<TemposExposicao>();
                db.CreateTable<Consequencia>();
                db.CreateTable<PessoasExposta>();
                db.CreateTable<Probabilidade>();
                db.CreateTable<Severidade>();
                db.CreateTable<ClassesRisco>();
                db.CreateTable<Unidade>();
                db.CreateTable<Controle>();
                db.CreateTable<Dominio>();
                db.CreateTable<Mapeamento>();
                db.CreateTable<MedidaControle>();
                db.CreateTable<OrigensPerigo>();
                db.CreateTable<IntensidadesExposicao>();
                db.CreateTable<JustificativaAlteracao>();
                db.CreateTable<Incidencia>();
                db.CreateTable<Temporalidade>();
                db.CreateTable<TiposExposicao>();
                db.CreateTable<TarefaCaracterizacao>();
                db.CreateTable<ResultadoMapeamentoUnidade>();
                db.CreateTable<CategoriaEventoIndesejado>();
                db.CreateTable<Perigo>();
                db.CreateTable<MatrizRisco>();
                db.CreateTable<VariavelRisco>();
                db.CreateTable<OpcaoVariavelRisco>();
                db.CreateTable<MotivoPrediction>();
                db.CreateTable<WCMAssessment>();
                db.CreateTable<WCMVariavelAssessment>();
                db.CreateTable<ControleTarefaAssessment>();
                db.CreateTable<TarefaWCM>();
                db.CreateTable<ResultadoAssessmentUnidade>();
                // LogErroSincronismo belongs to this subset, so after DropTablesParte the rows
                // read by LogErroSincronismoRepository are gone, and queries on it fail until this
                // call recreates the table.
                db.CreateTable<LogErroSincronismo>();
                db.CreateTable<Log>();
                db.CreateTable<LOTO>();
                db.CreateTable<LOTOAuxiliar>();
                db.CreateTable<BloqueioLOTO>();
                db.CreateTable<Maquina>();
                db.CreateTable<EnergiaLOTO>();
                db.CreateTable<UnidadeSequencia>();
            }
            catch (Exception ex)
            {
                // Rewraps failures the same way as CreateTables, with this method's name in the
                // message.
                throw new Exception("Método: CreateTablesParte <br/> Classe: AuxiliarRepository <br/> " + ex.Message);
            }
        }
        
        /// <summary>
        /// Drops exactly the tables CreateTablesParte creates, so the pair resets that subset while
        /// Variaveis, ControleConfiguracao, ClasseExposicao and MedicaoQuanti keep their data.
        /// Unlike DropTables, it leaves App.UltimaSync unchanged.
        /// </summary>
        public static void DropTablesParte()
        {
            try
            {
                db.DropTable<Energia>();
                db.DropTable<CondicoesPerigosa>();
                db.DropTable<CondicoesOperacao>();
                db.DropTable<Ambiente>();
                db.DropTable<Agente>();
                db.DropTable<EventosIndesejado>();
                db.DropTable<LesoesDano>();
                db.DropTable<CategoriasControle>();
                db.DropTable<EficaciasControle>();
                db.DropTable<QualidadesControle>();
                db.DropTable<ConscienciasPerigo>();
                db.DropTable<Abrangencia>();
                db.DropTable<TemposExposicao>();
                db.DropTable<Consequencia>();
                db.DropTable<PessoasExposta>();
                db.DropTable<Probabilidade>();
                db.DropTable<Severidade>();
                db.DropTable<ClassesRisco>();
                db.DropTable<Unidade>();
                db.DropTable<Controle>();
                db.DropTable<Dominio>();
                db.DropTable<Mapeamento>();
                db.DropTable<MedidaControle>();                
                db.DropTable<OrigensPerigo>();
                db.DropTable<IntensidadesExposicao>();
                db.DropTable<JustificativaAlteracao>();
                db.DropTable<Incidencia>();                
                db.DropTable<Temporalidade>();
                db.DropTable<TiposExposicao>();
                db.DropTable<TarefaCaracterizacao>();
                db.DropTable<ResultadoMapeamentoUnidade>();
                db.DropTable<CategoriaEventoIndesejado>();
                db.DropTable<Perigo>();
                db.DropTable<MatrizRisco>();
                db.DropTable<VariavelRisco>();
                db.DropTable<OpcaoVariavelRisco>();
                db.DropTable<MotivoPrediction>();
                db.DropTable<WCMAssessment>();
                db.DropTable<WCMVariavelAssessment>();
                db.DropTable<ControleTarefaAssessment>();
                db.DropTable<TarefaWCM>();
                db.DropTable<ResultadoAssessmentUnidade>();
                db.DropTable<LogErroSincronismo>();
                db.DropTable<Log>();
                db.DropTable<LOTO>();
                db.DropTable<LOTOAuxiliar>();
                db.DropTable<BloqueioLOTO>();
                db.DropTable<Maquina>();
                db.DropTable<EnergiaLOTO>();
                // If every call before this one succeeded, none of the 50 subset tables exist
                // until CreateTablesParte or CreateTables runs.
                db.DropTable<UnidadeSequencia>();
            }
            catch (Exception ex)
            {
                // Drops already done are not rolled back before the rewrapped exception leaves the
                // method.
                throw new Exception("Método: DropTablesParte <br/> Classe: AuxiliarRepository <br/> " + ex.Message);
            }
        }
    }
    #endregion METODOS
}
