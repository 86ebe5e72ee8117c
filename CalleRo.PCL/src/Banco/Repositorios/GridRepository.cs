/*
 * Reads risk-mapping, evaluation and WCM assessment rows from the local SQLite database and shapes
 * them into view models for summaries and grids. Each method asks LangHelperPCL for the
 * description column that matches the user's language, splices it into one SQL string per lookup
 * table, and maps the result onto a type through the quoted column aliases. The two summary
 * queries and the assessment query take lists of ids and keep only units with TIPO = 1. PopulaGrid
 * and RetornarLinhaGrid first look rows up by server OIDs and fall back to mobile ids when that
 * finds nothing. On an exception, four methods return null, PopulaGrid rethrows, and
 * RetornarControles has no handler.
 */
using System.Collections.Generic;
using CalleRo.Domain.Entidades.NotMapped;
using System;
using System.Linq;
using CalleRo.PCL.Dependency;
using Xamarin.Forms;
using CalleRo.PCL.Langs;
using CalleRo.Domain.Entidades;
using CalleRo.Domain.Entidades.AssessmentWCM.Grids;
using CalleRo.Domain.Entidades.AssessmentWCM;
using SQLite.Net;

namespace CalleRo.PCL.Banco.Repositorios
{
    /// <summary>
    /// The class holds no state besides db, which is copied from ConexaoSQLite.db when the class is
    /// first used. If ConexaoSQLite.db is later set to another connection, these methods keep using
    /// the one they captured. Each method formats its integer arguments into the SQL with ToString,
    /// so ints need no quoting. Rows are read into types such as LinhaGrid, so a column alias must
    /// match a property name on that type to be filled.
    /// </summary>
    public static class GridRepository
    {
        /// <summary>
        /// All queries here run on the shared ConexaoSQLite connection.
        /// </summary>
        static SQLiteConnection db = ConexaoSQLite.db;
        //Avaliações
        public static List<MedidasControlePorAvaliacao> RetornarControles(List<int> OIDS)
        {
            // The ids are joined into the IN list, for example [3, 7] gives "IN (3,7)"; an empty
            // list gives "IN ()", which SQLite accepts and matches nothing.
            return db.Query<MedidasControlePorAvaliacao>(@"SELECT Avaliacao as 'Avaliacao', Controle as 'Controle',Qualidade as 'Qualidade' FROM MEDIDACONTROLE WHERE Avaliacao IN (" + string.Join(",", OIDS) + ")");
        }
        /// <summary>
        /// Returns one summary row for each mapping of the given units that has the given risk
        /// class, with the localized condition, event, probability, severity and risk descriptions
        /// and their colours. For example, OIDS [5, 9] and ClasseRisco 2 produce WHERE
        /// A.ClasseRisco = 2 AND A.UNIDADE IN(5,9) AND U.TIPO = 1. The WHERE clause is tied to the
        /// mapping's own ClasseRisco column, so the CR join always yields the description of that
        /// same class. Each row has the same shape as the row returned by RetornarAvaliacaoPorID.
        /// </summary>
        public static List<AvaliacaoConsultaSumario> RetornarSumarioSELSAVIO(List<int> OIDS, int ClasseRisco)
        {
            // The try covers the language lookup as well as the query, so an error in either one
            // ends in the same null result.
            try
            {
                // lang is a column name chosen for the user's language and is spliced into the
                // SELECT, so every joined table queried with it must have that column.
                string lang = LangHelperPCL.RetornarConcateamentoDescricaoComidioma("Descricao");
                // Inner joins mean a mapping missing any lookup (condition, event, class,
                // probability or severity) is left out; only units with TIPO = 1 are listed.
                return db.Query<AvaliacaoConsultaSumario>(@"SELECT 
A.OIDAvaliacao as 'OIDAvaliacao',
A.OIDMapeamento as 'OIDMapeamento',
U.OID as 'Unidade',
U.Acao as 'Hierarquia', 
U.Descricao as 'Tarefa', 
CP." + lang + @" as 'Condicao', 
EI." + lang + @" as 'Evento', 
P." + lang + @" as 'Probabilidade', 
P.CorFundo as 'ProbabilidadeCorFundo',
P.CorTexto as 'ProbabilidadeCorTexto', 
S." + lang + @" as 'Severidade', 
S.CorFundo as 'SeveridadeCorFundo',
S.CorTexto as 'SeveridadeCorTexto', 
CR." + lang + @" as 'Risco', 
CR.CorFundo as 'RiscoCorFundo',
CR.CorTexto as 'RiscoCorTexto' 
FROM MAPEAMENTO A 
INNER JOIN UNIDADE U on A.UNIDADE = U.OID
INNER JOIN CONDICOESPERIGOSA CP on A.CondicaoPerigosa = CP.OID 
INNER JOIN EventosIndesejado EI on A.EventoIndesejado = EI.OID 
INNER JOIN ClassesRisco CR on A.ClasseRisco = CR.OID 
INNER JOIN PROBABILIDADE P on A.PROBABILIDADE = P.OID
INNER JOIN SEVERIDADE S on A.SEVERIDADE = S.OID
WHERE A.ClasseRisco = " + ClasseRisco.ToString() + @" AND A.UNIDADE IN(" + string.Join(",", OIDS) + @") AND U.TIPO = 1 ").ToList();
            }
            catch (Exception)
            {
                // Any failure returns null rather than an empty list, so callers must tell the two
                // apart.
                return null;
            }
        }

        //AssessmentWCM
        public static List<ResultadoAssessmentUnidadeConsulta> RetornarUnidadesAssessment(List<int> OIDS, int Classe)
        {
            // Lists the WCM assessments of the given units whose after-controls risk equals
            // Classe. Each row carries before and after totals, risk colours and descriptions, and
            // the hazard's image path. All six MATRIZRISCO joins are inner joins, so an assessment
            // whose probability, severity or risk is unset before or after controls is left out.
            // The try also covers the read of App.UsuarioLogado, so if that is null the
            // NullReferenceException is caught and null is returned.
            try
            {
                // lang is used for the hazard description from PERIGO and for both risk
                // descriptions from MATRIZRISCO, so every one of these tables must have that
                // column.
                string lang = LangHelperPCL.RetornarConcateamentoDescricaoComidioma("Descricao");
                // The user's option is written into the SQL as the literal 1 or 0 and read back as
                // the UtilizarVariaveis column.
                string Opcoes = App.UsuarioLogado.AssessmentWCMOpcoes ? "1" : "0";
                // Totals are probability weight times severity weight, before and after controls;
                // weights 3 and 4 give 12. Rows are filtered by the "after" risk, not the "before"
                // one.
                var r1 = db.Query<ResultadoAssessmentUnidadeConsulta>(@"SELECT 
U.OID AS 'Unidade',
P.OID AS 'Perigo',
WCMA.OIDWCMAssessment AS 'OIDWCMAssessment', 
P.DiretorioImagem,
P." + lang + @" AS 'EventoIndesejadoDescricao',
(MRPA.Peso* MRSA.Peso) as 'TotalAntes', 
(MRPD.Peso* MRSD.Peso) as 'TotalDepois',  
MRRA.CorFundo AS 'RiscoAntesCorFundo', 
MRRD.CorFundo AS 'RiscoDepoisCorFundo', 
MRRA.CorTexto AS 'RiscoAntesCorTexto', 
MRRD.CorTexto AS 'RiscoDepoisCorTexto', 
" + (Opcoes) + @" AS 'UtilizarVariaveis',
MRRA." + lang + @" AS 'DescricaoAntes',
MRRD." + lang + @" AS 'DescricaoDepois'
FROM WCMAssessment WCMA 
INNER JOIN UNIDADE U ON WCMA.Tarefa = U.OID 
INNER JOIN MATRIZRISCO MRPA ON MRPA.OID = WCMA.ProbabilidadeAntes 
INNER JOIN MATRIZRISCO MRPD ON MRPD.OID = WCMA.ProbabilidadeDepois 
INNER JOIN MATRIZRISCO MRSA ON MRSA.OID = WCMA.SeveridadeAntes 
INNER JOIN MATRIZRISCO MRSD ON MRSD.OID = WCMA.SeveridadeDepois 
INNER JOIN MATRIZRISCO MRRA ON MRRA.OID = WCMA.RiscoAntes 
INNER JOIN MATRIZRISCO MRRD ON MRRD.OID = WCMA.RiscoDepois 
INNER JOIN PERIGO P ON WCMA.Perigo = P.OID
WHERE WCMA.RiscoDepois = " + Classe.ToString() + " AND U.OID IN(" + string.Join(",", OIDS) + ") AND U.TIPO = 1 ").ToList();

                // Stored image paths are relative; each gets the hazards root folder and "/" in
                // front, for example root "R" and "a.png" give "R/a.png".
                r1.ForEach(x => x.DiretorioImagem = DependencyService.Get<IDisco>().RetornarPastaRaizPerigos() + "/" + x.DiretorioImagem);
                // The paths were rewritten in place on the same list that ToList produced. The
                // rows returned already carry the root folder, and an empty result comes back as
                // an empty list, not null.
                return r1;
            }
            catch (Exception)
            {
                // Any failure, including in the path step, returns null.
                return null;
            }
        }

        //Avaliações
        public static AvaliacaoConsultaSumario RetornarAvaliacaoPorID(int OID)
        {
            // Runs the same SELECT and joins as RetornarSumarioSELSAVIO but matches a single
            // evaluation instead of a unit list and risk class. For example, OID 42 gives WHERE
            // A.OIDAvaliacao = 42 AND U.TIPO = 1. There is no ORDER BY, so if several mappings
            // share that evaluation id, the row FirstOrDefault picks depends on the order SQLite
            // returns them in.
            try
            {
                // The column list must stay in step with RetornarSumarioSELSAVIO, because both
                // fill AvaliacaoConsultaSumario through the same aliases.
                string lang = LangHelperPCL.RetornarConcateamentoDescricaoComidioma("Descricao");
                // Returns the first matching row, or null when none matches or the query fails.
                return db.Query<AvaliacaoConsultaSumario>(@"SELECT 
A.OIDAvaliacao as 'OIDAvaliacao',
A.OIDMapeamento as 'OIDMapeamento',
U.OID as 'Unidade',
U.Acao as 'Hierarquia', 
U.Descricao as 'Tarefa', 
CP." + lang + @" as 'Condicao', 
EI." + lang + @" as 'Evento', 
P." + lang + @" as 'Probabilidade', 
P.CorFundo as 'ProbabilidadeCorFundo',
P.CorTexto as 'ProbabilidadeCorTexto', 
S." + lang + @" as 'Severidade', 
S.CorFundo as 'SeveridadeCorFundo',
S.CorTexto as 'SeveridadeCorTexto', 
CR." + lang + @" as 'Risco', 
CR.CorFundo as 'RiscoCorFundo',
CR.CorTexto as 'RiscoCorTexto' 
FROM MAPEAMENTO A 
INNER JOIN UNIDADE U on A.UNIDADE = U.OID
INNER JOIN CONDICOESPERIGOSA CP on A.CondicaoPerigosa = CP.OID 
INNER JOIN EventosIndesejado EI on A.EventoIndesejado = EI.OID 
INNER JOIN ClassesRisco CR on A.ClasseRisco = CR.OID 
INNER JOIN PROBABILIDADE P on A.PROBABILIDADE = P.OID
INNER JOIN SEVERIDADE S on A.SEVERIDADE = S.OID
WHERE A.OIDAvaliacao = " + OID.ToString() + @" AND U.TIPO = 1 ").FirstOrDefault();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Lists one row per mapping of a unit, first by the unit's OID and, when that finds
        /// nothing, by its MobileID passed in Mobile.
        /// </summary>
        public static List<LinhaGrid> PopulaGrid(int unidadeId , string Mobile)
        {
            // The try wraps both queries, so an exception in the first query skips the MobileID
            // fallback entirely and is rethrown below.
            try
            {
                // lang is computed once and used for the fifteen lookup descriptions in both
                // queries. Every left-joined table, from Ambiente through ClassesRisco, must have
                // that column, or the query fails. SQLite fills the non-grouped columns of each
                // MapeamentoId group from one row of that group, so duplicates caused by the joins
                // collapse to one grid line.
                string lang = LangHelperPCL.RetornarConcateamentoDescricaoComidioma("Descricao");
                Mapeamento mapeamento = new Mapeamento();
                var Transicao = new List<LinhaGrid>();
                // Left joins keep mappings whose lookups are unset; those description columns come
                // back null. GROUP BY MapeamentoId leaves one row per mapping.
                Transicao = db.Query<LinhaGrid>(@"SELECT 
                DISTINCT 
                U.MobileID as 'MobileUnidade', 
                M.MobileID_Mapeamento as 'MobileMapeamento', 
                M.MobileID_Avaliacao as 'MobileAvaliacao', 
                M.MapeamentoId AS 'MapeamentoId', 
                M.GCRecord_Mapeamento as 'GCRecord_Mapeamento',
                M.GCRecord_Avaliacao as 'GCRecord_Avaliacao',
                M.OIDAvaliacao AS 'OIDAvaliacao',
                M.OIDMapeamento AS 'OIDMapeamento',
                U.Descricao AS 'DescricaoUnidade',
                AM." + lang + @" AS 'DescricaoAmbiente',
                E." + lang + @" AS 'DescricaoEnergia',
                CP." + lang + @" AS 'DescricaoCondicaoPerigosa',
                M.Circunstancias AS 'CircunstanciasCondicaoPerigosa',
                OP." + lang + @" AS 'DescricaoOrigemCondicaoPerigosa',
                M.Incidencia AS 'Incidencia',
                CO." + lang + @" AS 'DescricaoCondicaoOperacao',
                M.Temporalidade AS 'Temporalidade',
                M.TipoExposicao AS 'TipoExposicao',
                EI." + lang + @" AS 'DescricaoEventoIndesejado',
                LD." + lang + @" AS 'DescricaoLesoesDano',
                CSP." + lang + @" AS 'DescricaoConscienciasPerigo',
                PE." + lang + @" AS 'DescricaoPessoasExposta',
                M.StatusRegistro as 'StatusRegistro',
                C." + lang + @" AS 'Consequencia',
                AB." + lang + @" AS 'Abrangencia',
                EC." + lang + @" AS 'DescricaoEficaciasControle',
                PRO." + lang + @" AS 'Probabilidade',
                SEV." + lang + @" AS 'DescricaoSeveridade',
                CR." + lang + @" AS 'DescricaoClassesRisco', 
                M.SYNC_DATE_Mapeamento as 'SYNC_DATE_Mapeamento', 
                M.SYNC_DATE_Avaliacao AS  'SYNC_DATE_Avaliacao', 
                U.OID AS 'OIDUnidade', 
                CR.CorFundo AS 'CorFundoClasseRisco', 
                CR.CorTexto AS 'CorTextoClasseRisco'FROM Mapeamento AS M 
                INNER JOIN Unidade AS U ON M.Unidade = U.OID 
                LEFT OUTER JOIN Ambiente AS AM on M.Ambiente = AM.OID 
                LEFT OUTER JOIN Energia AS E ON M.Energia = E.OID 
                LEFT OUTER JOIN CondicoesPerigosa AS CP ON M.CondicaoPerigosa = CP.OID 
                LEFT OUTER JOIN OrigensPerigo AS OP ON M.OrigemPerigo = OP.OID 
                LEFT OUTER JOIN CondicoesOperacao AS CO ON M.CondicoesOperacao = CO.OID 
                LEFT OUTER JOIN EventosIndesejado AS EI ON M.EventoIndesejado = EI.OID 
                LEFT OUTER JOIN LesoesDano AS LD ON M.LesaoDano = LD.OID 
                LEFT OUTER JOIN ConscienciasPerigo AS CSP ON M.ConscienciaPerigo = CSP.OID 
                LEFT OUTER JOIN PessoasExposta AS PE ON M.PessoaExposta = PE.OID 
                LEFT OUTER JOIN EficaciasControle AS EC ON M.EficaciaControle = EC.OID 
                LEFT OUTER JOIN Consequencia AS C ON M.Consequencia = C.OID 
                LEFT OUTER JOIN Abrangencia AS AB ON M.Abrangencia = AB.OID 
                LEFT OUTER JOIN Probabilidade AS PRO ON M.Probabilidade = PRO.OID 
                LEFT OUTER JOIN Severidade AS SEV ON M.Severidade = SEV.OID 
                LEFT OUTER JOIN ClassesRisco AS CR ON M.ClasseRisco = CR.OID 
                WHERE M.Unidade='" + unidadeId.ToString() + "' and U.Tipo = 1 and ( M.GCRecord_Mapeamento = '' or M.GCRecord_Mapeamento is null ) and (M.GCRecord_Avaliacao = '' or M.GCRecord_Avaliacao is null ) GROUP BY M.MapeamentoId").ToList();
                // The second query joins Unidade on MobileID instead of OID, for mappings that
                // store the unit's MobileID; Mobile is bound as a parameter.
                if (Transicao == null || Transicao.Count <= 0)
                {
                    // Only Mobile is used here and unidadeId is ignored. For example, a unit with
                    // OID 12 and MobileID "u-7" is first searched for as M.Unidade = '12' and, if
                    // nothing matches, as M.Unidade = 'u-7'. The same Tipo = 1 and empty-GCRecord
                    // filters apply, so a deleted-marked mapping is still excluded by this
                    // fallback.
                    Transicao = db.Query<LinhaGrid>(@"SELECT 
                DISTINCT 
                U.MobileID as 'MobileUnidade', 
                M.MobileID_Mapeamento as 'MobileMapeamento', 
                M.MobileID_Avaliacao as 'MobileAvaliacao', 
                M.MapeamentoId AS 'MapeamentoId', 
                M.GCRecord_Mapeamento as 'GCRecord_Mapeamento',
                M.GCRecord_Avaliacao as 'GCRecord_Avaliacao',
                M.OIDAvaliacao AS 'OIDAvaliacao',
                M.OIDMapeamento AS 'OIDMapeamento',
                U.Descricao AS 'DescricaoUnidade',
                AM." + lang + @" AS 'DescricaoAmbiente',
                E." + lang + @" AS 'DescricaoEnergia',
                CP." + lang + @" AS 'DescricaoCondicaoPerigosa',
                M.Circunstancias AS 'CircunstanciasCondicaoPerigosa',
                OP." + lang + @" AS 'DescricaoOrigemCondicaoPerigosa',
                M.Incidencia AS 'Incidencia',
                CO." + lang + @" AS 'DescricaoCondicaoOperacao',
                M.Temporalidade AS 'Temporalidade',
                M.TipoExposicao AS 'TipoExposicao',
                EI." + lang + @" AS 'DescricaoEventoIndesejado',
                LD." + lang + @" AS 'DescricaoLesoesDano',
                CSP." + lang + @" AS 'DescricaoConscienciasPerigo',
                PE." + lang + @" AS 'DescricaoPessoasExposta',
                M.StatusRegistro as 'StatusRegistro',
                C." + lang + @" AS 'Consequencia',
                AB." + lang + @" AS 'Abrangencia',
                EC." + lang + @" AS 'DescricaoEficaciasControle',
                PRO." + lang + @" AS 'Probabilidade',
                SEV." + lang + @" AS 'DescricaoSeveridade',
                CR." + lang + @" AS 'DescricaoClassesRisco', 
                M.SYNC_DATE_Mapeamento as 'SYNC_DATE_Mapeamento', 
                M.SYNC_DATE_Avaliacao AS  'SYNC_DATE_Avaliacao', 
                U.OID AS 'OIDUnidade', 
                CR.CorFundo AS 'CorFundoClasseRisco', 
                CR.CorTexto AS 'CorTextoClasseRisco'FROM Mapeamento AS M 
                INNER JOIN Unidade AS U ON M.Unidade = U.MobileID 
                LEFT OUTER JOIN Ambiente AS AM on M.Ambiente = AM.OID 
                LEFT OUTER JOIN Energia AS E ON M.Energia = E.OID 
                LEFT OUTER JOIN CondicoesPerigosa AS CP ON M.CondicaoPerigosa = CP.OID 
                LEFT OUTER JOIN OrigensPerigo AS OP ON M.OrigemPerigo = OP.OID 
                LEFT OUTER JOIN CondicoesOperacao AS CO ON M.CondicoesOperacao = CO.OID 
                LEFT OUTER JOIN EventosIndesejado AS EI ON M.EventoIndesejado = EI.OID 
                LEFT OUTER JOIN LesoesDano AS LD ON M.LesaoDano = LD.OID 
                LEFT OUTER JOIN ConscienciasPerigo AS CSP ON M.ConscienciaPerigo = CSP.OID 
                LEFT OUTER JOIN PessoasExposta AS PE ON M.PessoaExposta = PE.OID 
                LEFT OUTER JOIN EficaciasControle AS EC ON M.EficaciaControle = EC.OID 
                LEFT OUTER JOIN Consequencia AS C ON M.Consequencia = C.OID 
                LEFT OUTER JOIN Abrangencia AS AB ON M.Abrangencia = AB.OID 
                LEFT OUTER JOIN Probabilidade AS PRO ON M.Probabilidade = PRO.OID 
                LEFT OUTER JOIN Severidade AS SEV ON M.Severidade = SEV.OID 
                LEFT OUTER JOIN ClassesRisco AS CR ON M.ClasseRisco = CR.OID 
                WHERE M.Unidade = ? and U.Tipo = 1 and ( M.GCRecord_Mapeamento = '' or M.GCRecord_Mapeamento is null ) and (M.GCRecord_Avaliacao = '' or M.GCRecord_Avaliacao is null ) GROUP BY M.MapeamentoId", Mobile).ToList();
                }

                // When neither lookup matches, the result is an empty list rather than null,
                // because ToList always produces a list.
                return Transicao;
            }
            catch (Exception e)
            {
                // Failures propagate to the caller here, unlike the other methods in this class,
                // which return null.
                throw e;
            }

        }

        /// <summary>
        /// Looks up one row first by server OIDs and then, if none is found, by the two mobile ids;
        /// unlike PopulaGrid there is no Tipo filter.
        /// </summary>
        public static LinhaGrid RetornarLinhaGrid(int OIDMapeamento, int OIDAvaliacao, string MobileMapeamento = null, string MobileAvaliacao = null)
        {
            // The try covers both lookups. Any error in the language lookup, the OID query or the
            // mobile-id query ends in the null below.
            try
            {
                // lang feeds the same fifteen lookup columns as PopulaGrid, so a change to the
                // column list there should be copied here to keep LinhaGrid filled the same way.
                string lang = LangHelperPCL.RetornarConcateamentoDescricaoComidioma("Descricao");
                Mapeamento mapeamento = new Mapeamento();
                var Transicao = new LinhaGrid();
                // Rows whose mapping or evaluation carries a non-empty GCRecord are excluded, so a
                // marked row is never returned.
                Transicao = db.Query<LinhaGrid>(@"SELECT 
                DISTINCT 
                U.MobileID as 'MobileUnidade', 
                M.MobileID_Mapeamento as 'MobileMapeamento', 
                M.MobileID_Avaliacao as 'MobileAvaliacao', 
                M.MapeamentoId AS 'MapeamentoId', 
                M.GCRecord_Mapeamento as 'GCRecord_Mapeamento',
                M.GCRecord_Avaliacao as 'GCRecord_Avaliacao',
                M.OIDAvaliacao AS 'OIDAvaliacao',
                M.OIDMapeamento AS 'OIDMapeamento',
                U.Descricao AS 'DescricaoUnidade',
                AM." + lang + @" AS 'DescricaoAmbiente',
                E." + lang + @" AS 'DescricaoEnergia',
                CP." + lang + @" AS 'DescricaoCondicaoPerigosa',
                M.Circunstancias AS 'CircunstanciasCondicaoPerigosa',
                OP." + lang + @" AS 'DescricaoOrigemCondicaoPerigosa',
                M.Incidencia AS 'Incidencia',
                CO." + lang + @" AS 'DescricaoCondicaoOperacao',
                M.Temporalidade AS 'Temporalidade',
                M.TipoExposicao AS 'TipoExposicao',
                EI." + lang + @" AS 'DescricaoEventoIndesejado',
                LD." + lang + @" AS 'DescricaoLesoesDano',
                CSP." + lang + @" AS 'DescricaoConscienciasPerigo',
                PE." + lang + @" AS 'DescricaoPessoasExposta',
                M.StatusRegistro as 'StatusRegistro',
                C." + lang + @" AS 'Consequencia',
                AB." + lang + @" AS 'Abrangencia',
                EC." + lang + @" AS 'DescricaoEficaciasControle',
                PRO." + lang + @" AS 'Probabilidade',
                SEV." + lang + @" AS 'DescricaoSeveridade',
                CR." + lang + @" AS 'DescricaoClassesRisco', 
                M.SYNC_DATE_Mapeamento as 'SYNC_DATE_Mapeamento', 
                M.SYNC_DATE_Avaliacao AS  'SYNC_DATE_Avaliacao', 
                U.OID AS 'OIDUnidade', 
                CR.CorFundo AS 'CorFundoClasseRisco', 
                CR.CorTexto AS 'CorTextoClasseRisco'FROM Mapeamento AS M 
                INNER JOIN Unidade AS U ON M.Unidade = U.OID 
                LEFT OUTER JOIN Ambiente AS AM on M.Ambiente = AM.OID 
                LEFT OUTER JOIN Energia AS E ON M.Energia = E.OID 
                LEFT OUTER JOIN CondicoesPerigosa AS CP ON M.CondicaoPerigosa = CP.OID 
                LEFT OUTER JOIN OrigensPerigo AS OP ON M.OrigemPerigo = OP.OID 
                LEFT OUTER JOIN CondicoesOperacao AS CO ON M.CondicoesOperacao = CO.OID 
                LEFT OUTER JOIN EventosIndesejado AS EI ON M.EventoIndesejado = EI.OID 
                LEFT OUTER JOIN LesoesDano AS LD ON M.LesaoDano = LD.OID 
                LEFT OUTER JOIN ConscienciasPerigo AS CSP ON M.ConscienciaPerigo = CSP.OID 
                LEFT OUTER JOIN PessoasExposta AS PE ON M.PessoaExposta = PE.OID 
                LEFT OUTER JOIN EficaciasControle AS EC ON M.EficaciaControle = EC.OID 
                LEFT OUTER JOIN Consequencia AS C ON M.Consequencia = C.OID 
                LEFT OUTER JOIN Abrangencia AS AB ON M.Abrangencia = AB.OID 
                LEFT OUTER JOIN Probabilidade AS PRO ON M.Probabilidade = PRO.OID 
                LEFT OUTER JOIN Severidade AS SEV ON M.Severidade = SEV.OID 
                LEFT OUTER JOIN ClassesRisco AS CR ON M.ClasseRisco = CR.OID 
                WHERE M.OIDMapeamento = " + OIDMapeamento.ToString() + " and M.OIDAvaliacao = " + OIDAvaliacao.ToString() + @" and ( M.GCRecord_Mapeamento = '' or M.GCRecord_Mapeamento is null ) and (M.GCRecord_Avaliacao = '' or M.GCRecord_Avaliacao is null ) GROUP BY M.MapeamentoId").FirstOrDefault();
                // Only a miss on the OID lookup triggers the mobile-id lookup; both ids must match
                // together.
                if (Transicao == null)
                {
                    // MobileMapeamento and MobileAvaliacao are bound as parameters. If the caller
                    // leaves either at its default of null, the comparison M.MobileID_Mapeamento =
                    // NULL is never true in SQL, so this fallback finds nothing and the method
                    // returns null. For example, a row created on the device with server OIDs 0
                    // and 0 is found only when both of its mobile ids are passed.
                    Transicao = db.Query<LinhaGrid>(@"SELECT 
                DISTINCT 
                U.MobileID as 'MobileUnidade', 
                M.MobileID_Mapeamento as 'MobileMapeamento', 
                M.MobileID_Avaliacao as 'MobileAvaliacao', 
                M.MapeamentoId AS 'MapeamentoId', 
                M.GCRecord_Mapeamento as 'GCRecord_Mapeamento',
                M.GCRecord_Avaliacao as 'GCRecord_Avaliacao',
                M.OIDAvaliacao AS 'OIDAvaliacao',
                M.OIDMapeamento AS 'OIDMapeamento',
                U.Descricao AS 'DescricaoUnidade',
                AM." + lang + @" AS 'DescricaoAmbiente',
                E." + lang + @" AS 'DescricaoEnergia',
                CP." + lang + @" AS 'DescricaoCondicaoPerigosa',
                M.Circunstancias AS 'CircunstanciasCondicaoPerigosa',
                OP." + lang + @" AS 'DescricaoOrigemCondicaoPerigosa',
                M.Incidencia AS 'Incidencia',
                CO." + lang + @" AS 'DescricaoCondicaoOperacao',
                M.Temporalidade AS 'Temporalidade',
                M.TipoExposicao AS 'TipoExposicao',
                EI." + lang + @" AS 'DescricaoEventoIndesejado',
                LD." + lang + @" AS 'DescricaoLesoesDano',
                CSP." + lang + @" AS 'DescricaoConscienciasPerigo',
                PE." + lang + @" AS 'DescricaoPessoasExposta',
                M.StatusRegistro as 'StatusRegistro',
                C." + lang + @" AS 'Consequencia',
                AB." + lang + @" AS 'Abrangencia',
                EC." + lang + @" AS 'DescricaoEficaciasControle',
                PRO." + lang + @" AS 'Probabilidade',
                SEV." + lang + @" AS 'DescricaoSeveridade',
                CR." + lang + @" AS 'DescricaoClassesRisco', 
                M.SYNC_DATE_Mapeamento as 'SYNC_DATE_Mapeamento', 
                M.SYNC_DATE_Avaliacao AS  'SYNC_DATE_Avaliacao', 
                U.OID AS 'OIDUnidade', 
                CR.CorFundo AS 'CorFundoClasseRisco', 
                CR.CorTexto AS 'CorTextoClasseRisco'FROM Mapeamento AS M 
                INNER JOIN Unidade AS U ON M.Unidade = U.OID 
                LEFT OUTER JOIN Ambiente AS AM on M.Ambiente = AM.OID 
                LEFT OUTER JOIN Energia AS E ON M.Energia = E.OID 
                LEFT OUTER JOIN CondicoesPerigosa AS CP ON M.CondicaoPerigosa = CP.OID 
                LEFT OUTER JOIN OrigensPerigo AS OP ON M.OrigemPerigo = OP.OID 
                LEFT OUTER JOIN CondicoesOperacao AS CO ON M.CondicoesOperacao = CO.OID 
                LEFT OUTER JOIN EventosIndesejado AS EI ON M.EventoIndesejado = EI.OID 
                LEFT OUTER JOIN LesoesDano AS LD ON M.LesaoDano = LD.OID 
                LEFT OUTER JOIN ConscienciasPerigo AS CSP ON M.ConscienciaPerigo = CSP.OID 
                LEFT OUTER JOIN PessoasExposta AS PE ON M.PessoaExposta = PE.OID 
                LEFT OUTER JOIN EficaciasControle AS EC ON M.EficaciaControle = EC.OID 
                LEFT OUTER JOIN Consequencia AS C ON M.Consequencia = C.OID 
                LEFT OUTER JOIN Abrangencia AS AB ON M.Abrangencia = AB.OID 
                LEFT OUTER JOIN Probabilidade AS PRO ON M.Probabilidade = PRO.OID 
                LEFT OUTER JOIN Severidade AS SEV ON M.Severidade = SEV.OID 
                LEFT OUTER JOIN ClassesRisco AS CR ON M.ClasseRisco = CR.OID 
                WHERE M.MobileID_Mapeamento = ? and M.MobileID_Avaliacao = ? and ( M.GCRecord_Mapeamento = '' or M.GCRecord_Mapeamento is null ) and (M.GCRecord_Avaliacao = '' or M.GCRecord_Avaliacao is null ) GROUP BY M.MapeamentoId", MobileMapeamento, MobileAvaliacao).FirstOrDefault();
                }

                // Transicao is the OID match when there is one, otherwise the mobile-id match, and
                // otherwise null.
                return Transicao;
            }
            catch (Exception)
            {
                // Any failure returns null, the same value as "not found".
                return null;
            }
        }
    }

}
