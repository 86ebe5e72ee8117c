/*
 * Builds the risk grid for one task by reading every hazard (Perigo) whose category has Assessment
 * = 1. Each hazard is left-joined to the task's WCMAssessment row and to six MatrizRisco rows:
 * probability, severity and risk, each before and after. It then fills in default colours and a
 * MobileID, so hazards not yet assessed still show as editable rows. Any exception makes it return
 * null instead of throwing.
 */
using CalleRo.PCL.Dependency;
using CalleRo.PCL.Langs;
using SQLite.Net;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CalleRo.PCL.Banco.Repositorios.SELSAVIOQuerys
{
    public static class WCMAssessmentQueryRepository
    {
        static SQLiteConnection db = ConexaoSQLite.db;

        public static List<Domain.Entidades.AssessmentWCM.Grids.GridRiscoWCM> RetornarGriRiscoWCM(int OIDTarefa, string MobileID)
        {
            try
            {
                // The task key is the numeric OID when nonzero, otherwise the MobileID, or "" when
                // that is null. For example, 42 gives "42", and 0 with a null MobileID gives "".
                string Tarefa = OIDTarefa == 0 ? (MobileID ?? "") : OIDTarefa.ToString();

                // The helper returns column names that are spliced into the SQL text. Only the two
                // task keys are bound as parameters.
                string campoDescricao = LangHelperPCL.RetornarConcateamentoDescricaoComidioma("Descricao");
                string campoCriterio = LangHelperPCL.RetornarConcateamentoDescricaoComidioma("Criterio");

                // The logged-in user's option is inlined as a literal 1 or 0 into the
                // UltilizarVariaveis column of every row.
                string Aplicavel = App.UsuarioLogado.AssessmentWCMOpcoes ? "1" : "0";

                // The left joins keep hazards that have no assessment, and their WCM and matrix
                // columns come back null. The join rejects Tarefa '0' and '', so an empty key
                // makes every hazard look unassessed. TotalAntes and TotalDepois are null when
                // either weight is missing.
                string Script = @"select WCM.MobileID as 'MobileID', WCM.OIDWCMAssessment as 'OIDWCMAssessment', WCM.OID as 'OIDWCM', P.OID as 'OIDPerigo', 
                                P." + campoDescricao + @" as 'DescricaoPerigo', P.URLImagem as 'URLImagem', '" + DependencyService.Get<IDisco>().RetornarPastaRaizPerigos() + @"/' as 'DiretorioImagem',
                                MPA.OID as 'ProbabilidadeAntesOID', MPA." + campoDescricao + @" as 'ProbabilidadeAntesDescricao', MPA." + campoCriterio + @" as 'ProbabilidadeAntesCriterio', MPA.CorFundo as 'ProbabilidadeAntesCorFundo', 
                                MPA.CorTexto as 'ProbabilidadeAntesCorTexto', MPA.Peso as 'ProbabilidadeAntesPeso', MPA.Inicio as 'ProbabilidadeAntesInicio', MPA.Fim as 'ProbabilidadeAntesFim',
                                MPD.OID as 'ProbabilidadeDepoisOID', MPD." + campoDescricao + @" as 'ProbabilidadeDepoisDescricao', MPD." + campoCriterio + @" as 'ProbabilidadeDepoisCriterio', MPD.CorFundo as 'ProbabilidadeDepoisCorFundo', 
                                MPD.CorTexto as 'ProbabilidadeDepoisCorTexto', MPD.Peso as 'ProbabilidadeDepoisPeso', MPD.Inicio as 'ProbabilidadeDepoisInicio', MPD.Fim as 'ProbabilidadeDepoisFim',
                                MSA.OID as 'SeveridadeAntesOID', MSA." + campoDescricao + @" as 'SeveridadeAntesDescricao', MSA." + campoCriterio + @" as 'SeveridadeAntesCriterio', MSA.CorFundo as 'SeveridadeAntesCorFundo', 
                                MSA.CorTexto as 'SeveridadeAntesCorTexto', MSA.Peso as 'SeveridadeAntesPeso', MSA.Inicio as 'SeveridadeAntesInicio', MSA.Fim as 'SeveridadeAntesFim',
                                MSD.OID as 'SeveridadeDepoisOID', MSD." + campoDescricao + @" as 'SeveridadeDepoisDescricao', MSD." + campoCriterio + @" as 'SeveridadeDepoisCriterio', MSD.CorFundo as 'SeveridadeDepoisCorFundo', 
                                MSD.CorTexto as 'SeveridadeDepoisCorTexto', MSD.Peso as 'SeveridadeDepoisPeso', MSD.Inicio as 'SeveridadeDepoisInicio', MSD.Fim as 'SeveridadeDepoisFim',
                                MRD.OID as 'RiscoDepoisOID', MRD." + campoDescricao + @" as 'RiscoDepoisDescricao', MRD." + campoCriterio + @" as 'RiscoDepoisCriterio', MRD.CorFundo as 'RiscoDepoisCorFundo', 
                                MRD.CorTexto as 'RiscoDepoisCorTexto', MRD.Peso as 'RiscoDepoisPeso', MRD.Inicio as 'RiscoDepoisInicio', MRD.Fim as 'RiscoDepoisFim',
                                MRA.OID as 'RiscoAntesOID', MRA." + campoDescricao + @" as 'RiscoAntesDescricao', MRA." + campoCriterio + @" as 'RiscoAntesCriterio', MRA.CorFundo as 'RiscoAntesCorFundo', 
                                MRA.CorTexto as 'RiscoAntesCorTexto', MRA.Peso as 'RiscoAntesPeso', MRA.Inicio as 'RiscoAntesInicio', MRA.Fim as 'RiscoAntesFim', 
                                ? as 'Tarefa', WCM.Aplicavel as 'Aplicavel', 
                                MPA.Peso * MSA.Peso as 'TotalAntes', MPD.Peso * MSD.Peso as 'TotalDepois', " + Aplicavel + @" as 'UltilizarVariaveis'
                                from Perigo P
                                inner join CategoriaEventoIndesejado CP on P.Categoria = CP.OID and CP.Assessment = 1
                                Left join WCMAssessment WCM on P.OID = WCM.Perigo and WCM.Tarefa = ? and WCM.Tarefa != '0' and WCM.Tarefa != ''
                                Left join MatrizRisco MPA on WCM.ProbabilidadeAntes = MPA.OID
                                Left join MatrizRisco MPD on WCM.ProbabilidadeDepois = MPD.OID
                                Left join MatrizRisco MSA on WCM.SeveridadeAntes = MSA.OID
                                Left join MatrizRisco MSD on WCM.SeveridadeDepois = MSD.OID
                                Left join MatrizRisco MRD on WCM.RiscoDepois = MRD.OID
                                Left join MatrizRisco MRA on WCM.RiscoAntes = MRA.OID";

                // The first parameter fills the selected 'Tarefa' column and the second filters
                // the WCMAssessment join. Both receive the same key.
                List<Domain.Entidades.AssessmentWCM.Grids.GridRiscoWCM> Lista = db.Query<Domain.Entidades.AssessmentWCM.Grids.GridRiscoWCM>(Script, Tarefa, Tarefa);


                Lista.ForEach(X =>
                {
                    // Joins the folder and the image name with "/". An empty name clears the path.
                    X.DiretorioImagem = X.NomeImagem != "" ? X.DiretorioImagem + "/" + X.NomeImagem : "";

                    // Missing colours fall back to black text (#000000) on a grey background
                    // (#dbdbdb) in all six matrix slots, which covers every unassessed hazard.
                    X.ProbabilidadeAntesCorTexto = String.IsNullOrEmpty(X.ProbabilidadeAntesCorTexto) ? "#000000" : X.ProbabilidadeAntesCorTexto;
                    X.ProbabilidadeAntesCorFundo = String.IsNullOrEmpty(X.ProbabilidadeAntesCorFundo) ? "#dbdbdb" : X.ProbabilidadeAntesCorFundo;

                    X.ProbabilidadeDepoisCorTexto = String.IsNullOrEmpty(X.ProbabilidadeDepoisCorTexto) ? "#000000" : X.ProbabilidadeDepoisCorTexto;
                    X.ProbabilidadeDepoisCorFundo = String.IsNullOrEmpty(X.ProbabilidadeDepoisCorFundo) ? "#dbdbdb" : X.ProbabilidadeDepoisCorFundo;

                    X.SeveridadeAntesCorFundo = String.IsNullOrEmpty(X.SeveridadeAntesCorFundo) ? "#dbdbdb" : X.SeveridadeAntesCorFundo;
                    X.SeveridadeAntesCorTexto = String.IsNullOrEmpty(X.SeveridadeAntesCorTexto) ? "#000000" : X.SeveridadeAntesCorTexto;

                    X.SeveridadeDepoisCorFundo = String.IsNullOrEmpty(X.SeveridadeDepoisCorFundo) ? "#dbdbdb" : X.SeveridadeDepoisCorFundo;
                    X.SeveridadeDepoisCorTexto = String.IsNullOrEmpty(X.SeveridadeDepoisCorTexto) ? "#000000" : X.SeveridadeDepoisCorTexto;

                    X.RiscoAntesCorFundo = String.IsNullOrEmpty(X.RiscoAntesCorFundo) ? "#dbdbdb" : X.RiscoAntesCorFundo;
                    X.RiscoAntesCorTexto = String.IsNullOrEmpty(X.RiscoAntesCorTexto) ? "#000000" : X.RiscoAntesCorTexto;

                    X.RiscoDepoisCorFundo = String.IsNullOrEmpty(X.RiscoDepoisCorFundo) ? "#dbdbdb" : X.RiscoDepoisCorFundo;
                    X.RiscoDepoisCorTexto = String.IsNullOrEmpty(X.RiscoDepoisCorTexto) ? "#000000" : X.RiscoDepoisCorTexto;

                    // Rows without a MobileID, such as unassessed hazards, get a new GUID on each
                    // call, so repeated calls return different ids for them.
                    X.MobileID = String.IsNullOrEmpty(X.MobileID) ? Guid.NewGuid().ToString() : X.MobileID;
                });

                return Lista;
            }
            catch (Exception)
            {
                // Failures of any kind, including from the language helper or the dependency
                // service, come back as null, so callers must check for it.
                return null;
            }
        }
    }
}
