/*
 * Reads and writes the WCM assessment tables of the local SQLite database through one static
 * connection, and builds joined views from them. Most lookups match a Tarefa or Assessment string
 * that holds either a server OID written as text or a mobile-generated ID. They also exclude the
 * "0" and empty values, so an unset side of the key cannot match stray rows. The ForPost methods
 * collect rows whose Registro is numerically 0. RetornarCategoria fills a caller's category list
 * with saved options, which it gets through RetornarWCMVariavelAssessment.
 */
using CalleRo.Domain.Entidades;
using CalleRo.Domain.Entidades.NotMapped;
using CalleRo.Domain.Enums;
using CalleRo.PCL.Banco.Repositorios.AssessmentWCM;
using CalleRo.PCL.Dependency;
using SQLite.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace CalleRo.PCL.Banco.Repositorios
{
    public static class WCMRepository
    {
        /// <summary>
        /// Shared connection, read from ConexaoSQLite.db once when the class is first used; every
        /// method here queries through it.
        /// </summary>
        private static SQLiteConnection db = ConexaoSQLite.db;

        public static List<WCMAssessment> Get()
        {
            return db.Table<WCMAssessment>().ToList();
        }

        public static List<WCMAssessment> RetornarWCMAssessmentPorUnidade(int OIDUnidade, string MobileID)
        {
            string OID = OIDUnidade.ToString();
            // The int key is compared as text because Tarefa is a string column. Example:
            // OIDUnidade 0 and MobileID "abc" give OID "0", and the "0" exclusion leaves only rows
            // tagged "abc". With MobileID also empty, nothing matches.
            return db.Table<WCMAssessment>().Where(x => (x.Tarefa == OID || x.Tarefa == MobileID) && x.Tarefa != "0" && x.Tarefa != "").ToList();
        }

        public static Perigo GetPerigoByID(int ID)
        {
            // Returns null when no hazard has this OID.
            return db.Table<Perigo>().Where(Xamarin => Xamarin.OID == ID).FirstOrDefault();
        }

        public static List<MotivoPrediction> GetMotivoPrediction()
        {
            return db.Table<MotivoPrediction>().ToList();
        }

        public static List<ControleTarefaAssessment> RetornarAssessmentControleWCMPorID(int IDTarefa, string MobileID)
        {
            string _IDTarefa = IDTarefa.ToString();
            // Same dual-key rule as the unit lookup: the server ID as text or the mobile ID, never
            // the "0" or empty placeholders.
            return db.Table<ControleTarefaAssessment>().Where(x => (x.Tarefa == _IDTarefa || x.Tarefa == MobileID) && x.Tarefa != "" && x.Tarefa != "0").ToList();
        }

        public static TarefaWCM RetornarTarefaWCMPorID(int IDTarefa, string MobileID)
        {
            string _IDTarefa = IDTarefa.ToString();
            // Takes only the first matching row, so if both keys match different rows, the one
            // SQLite returns first wins.
            return db.Table<TarefaWCM>().Where(x => (x.Tarefa == _IDTarefa || x.Tarefa == MobileID) && x.Tarefa != "" && x.Tarefa != "0").FirstOrDefault();
        }

        public static int UpdateAll(List<WCMAssessment> list)
        {
            try
            {
                // A null or empty list returns 0 without touching the database.
                if (list == null || list.Count == 0) return 0;

                return db.UpdateAll(list);
            }
            catch (Exception ex)
            {

                // The rethrown exception carries only the original message text, prefixed with
                // HTML line breaks for display.
                throw new Exception("Método: UpdateAll <br/> Classe: Repository <br/> " + ex.Message);
            }

        }

        public static int InsertAll(List<WCMAssessment> list)
        {
            try
            {
                // As in UpdateAll, nothing is inserted and 0 is returned for a null or empty list.
                if (list == null || list.Count == 0) return 0;

                return db.InsertAll(list);
            }
            catch (Exception ex)
            {

                throw new Exception("Método: InsertAll <br/> Classe: Repository <br/> " + ex.Message);
            }
        }

        public static List<WCMAssessment> GetWCMAssessmentForPost()
        {
            // Registro is cast to int so the filter compares its numeric value 0.
            return db.Table<WCMAssessment>().Where(x => (int)x.Registro == 0).ToList();
        }

        public static List<WCMVariavelAssessment> GetWCMVariavelAssessmentForPost()
        {
            return db.Table<WCMVariavelAssessment>().Where(x => (int)x.Registro == 0).ToList();
        }

        public static List<ControleTarefaAssessment> GetControleTarefaWCMForPost()
        {
            return db.Table<ControleTarefaAssessment>().Where(x => (int)x.Registro == 0).ToList();
        }

        public static List<TarefaWCM> GetTarefaWCMForPost()
        {
            return db.Table<TarefaWCM>().Where(x => (int)x.Registro == 0).ToList();
        }

        public static List<CategoriaEventoIndesejado> GetCategoriaEventoByTipo(int Tipo)
        {

            // An unrecognised Tipo falls back to the SELSAVIO filter, so this method never returns
            // categories for an unknown type as empty by default.
            if (Tipo == (int)CategoriaEventoIndesejadoTipo.SELSAVIO)
            {

                return db.Table<CategoriaEventoIndesejado>().Where(Xamarin => Xamarin.SELSAVIO == true).ToList();
            }
            else if (Tipo == (int)CategoriaEventoIndesejadoTipo.Assessment)
            {

                return db.Table<CategoriaEventoIndesejado>().Where(Xamarin => Xamarin.Assessment == true).ToList();
            }
            else if (Tipo == (int)CategoriaEventoIndesejadoTipo.Prediction)
            {

                return db.Table<CategoriaEventoIndesejado>().Where(Xamarin => Xamarin.Prediction == true).ToList();
            }

            return db.Table<CategoriaEventoIndesejado>().Where(Xamarin => Xamarin.SELSAVIO == true).ToList();
        }

        public static List<Perigo> GetInnerJoinEventoECategoriaAssessment()
        {
            // Loads all hazards and only the categories flagged for Assessment, then joins them in
            // memory.
            List<Perigo> Perigo = PerigosWCMRepository.Get();
            List<CategoriaEventoIndesejado> Categoria = GetCategoriaEventoByTipo((int)CategoriaEventoIndesejadoTipo.Assessment);

            // This is an inner join on Perigo.Categoria = category OID, so hazards whose category
            // is not an Assessment category are dropped. Each result is a new Perigo with the
            // category attached. DiretorioImagem is built from the platform's hazard image folder
            // plus "/" plus NomeImagem.
            var getJoin = Perigo.Join(

                Categoria,
                x => x.Categoria,
                y => y.OID,
                (p, c) => new Perigo()
                {
                    Acao = p.Acao,
                    Categoria = p.Categoria,
                    CategoriaPerigo = c == null ? new CategoriaEventoIndesejado() : c,
                    Codigo = p.Codigo,
                    OID = p.OID,
                    Descricao_enUS = p.Descricao_enUS,
                    Descricao_esES = p.Descricao_esES,
                    Descricao_itIT = p.Descricao_itIT,
                    Descricao_ptBR = p.Descricao_ptBR,
                    Descricao_ruRU = p.Descricao_ruRU,
                    Descricao_skSK = p.Descricao_skSK,
                    Descricao_zhHans = p.Descricao_zhHans,
                    Sequencia = p.Sequencia,
                    SYNC_DATE = p.SYNC_DATE,
                    URLImagem = p.URLImagem,
                    DiretorioImagem = DependencyService.Get<IDisco>().RetornarPastaRaizPerigos() + "/" + p.NomeImagem
                }).ToList();

            return getJoin;
        }

        public static List<WCMAssessment> GetInnerJoinEventoEWCMAssessment(Unidade Unidade)
        {
            List<WCMAssessment> Lista = new List<WCMAssessment>();
            return Lista;
        }

        public static List<WCMAssessment> RetornarWCMAssessmentPorRiscoEUnidade(int Unidade, int RiscoDepois, string MobileID)
        {
            string OID = Unidade.ToString();
            // Adds a RiscoDepois equality filter on top of the usual dual-key Tarefa match.
            return db.Table<WCMAssessment>().Where(X => X.RiscoDepois == RiscoDepois && (X.Tarefa == OID || X.Tarefa == MobileID) && X.Tarefa != "0" && X.Tarefa != "" ).ToList();
        }

        public static List<WCMAssessment> GetInnerJoinUnidadeWCMAssessment(List<Unidade> ListaUnidade, List<WCMAssessment> ListaAssessment)
        {
            // A null unit list gives an empty result rather than an exception.
            if (ListaUnidade == null)
            {
                return new List<WCMAssessment>();
            }

            // Risk-matrix rows are loaded once and limited to the Assessment method, so the six
            // lookups per result below are in-memory scans.
            List<MatrizRisco> Lista = MatrizRiscoRepository.Get().Where(x=>x.Metodo == (int)MetodosWCM.Assessment).ToList();

            // Pairs each unit with every assessment whose Tarefa equals the unit's
            // TarefaWCM.Tarefa. Each pair produces a copy of the assessment with the unit
            // attached. Each of the six risk fields resolves this way: 0 gives a blank
            // MatrizRisco; any other value gives the matrix row with that OID, or null if none
            // exists. Example: ProbabilidadeAntes 5 gives the Assessment-method entry with OID 5.
            var getJoin = ListaUnidade.Join(

                ListaAssessment,
                x => x.TarefaWCM.Tarefa,
                y => y.Tarefa,
                (uni, asse) => new WCMAssessment()
                {
                    OIDWCMAssessment = asse.OIDWCMAssessment,
                    OID = asse.OID,
                    RiscoDepois = asse.RiscoDepois,
                    RiscoAntes = asse.RiscoAntes,
                    Tarefa = asse.Tarefa,
                    unidade = uni,
                    Acao = asse.Acao,
                    Aplicavel = asse.Aplicavel,
                    EventoIndesejado = asse.EventoIndesejado,
                    ImagemSwitch = asse.ImagemSwitch,
                    MobileID = asse.MobileID,
                    Modificado = asse.Modificado,
                    Perigo = asse.Perigo,
                    ProbabilidadeAntes = asse.ProbabilidadeAntes,
                    ProbabilidadeDepois = asse.ProbabilidadeDepois,
                    Registro = asse.Registro,
                    SeveridadeAntes = asse.SeveridadeAntes,
                    SeveridadeDepois = asse.SeveridadeDepois,
                    SYNC_DATE = asse.SYNC_DATE,
                    _ProbabilidadeAntes = asse.ProbabilidadeAntes == 0 ? new MatrizRisco() : Lista.Where(x => x.OID == asse.ProbabilidadeAntes).FirstOrDefault(),
                    _ProbabilidadeDepois = asse.ProbabilidadeDepois == 0 ? new MatrizRisco() : Lista.Where(x => x.OID == asse.ProbabilidadeDepois).FirstOrDefault(),
                    _RiscoAntes = asse.RiscoAntes == 0 ? new MatrizRisco() : Lista.Where(x => x.OID == asse.RiscoAntes).FirstOrDefault(),
                    _RiscoDepois = asse.RiscoDepois == 0 ? new MatrizRisco() : Lista.Where(x => x.OID == asse.RiscoDepois).FirstOrDefault(),
                    _SeveridadeAntes = asse.SeveridadeAntes == 0 ? new MatrizRisco() : Lista.Where(x => x.OID == asse.SeveridadeAntes).FirstOrDefault(),
                    _SeveridadeDepois = asse.SeveridadeDepois == 0 ? new MatrizRisco() : Lista.Where(x => x.OID == asse.SeveridadeDepois).FirstOrDefault()
                }).ToList();

            return getJoin;
        }

        public static TarefaWCM GetTarefaWCMByID(int OID, string MobileID)
        {
            string _OID = OID.ToString();

            // Matches the same rows as RetornarTarefaWCMPorID and returns the first.
            return db.Table<TarefaWCM>().Where(x => (x.Tarefa == _OID || x.Tarefa == MobileID) && x.Tarefa != "0" && x.Tarefa != "").FirstOrDefault();
        }

        public static List<OpcaoVariavelRisco> RetornarWCMVariavelAssessment(int AssessmentOID, string AssessmentMobile, TipoControleAntesDepois TipoControle)
        {
            string AssessmentOIDCorreto = AssessmentOID.ToString();

            // TipoControle picks which saved values are read: Antes selects rows with Antes true,
            // and anything else selects rows with Antes false.
            if (TipoControle == TipoControleAntesDepois.Antes) {

                // A positive server OID takes precedence; the mobile ID is used only when the OID
                // is 0 or negative.
                if (AssessmentOID > 0)
                {
                    var dd = db.Table<WCMVariavelAssessment>().Where(y => y.Assessment == AssessmentOIDCorreto && y.Antes == true).ToList();

                    if (dd != null) {

                        if (dd.Count > 0) {

                            // Each saved row is turned into an option by
                            // OpcaoVariavelRiscoRepository, using the row's option keys and its
                            // own OID and MobileID.
                            return dd.Select(x => OpcaoVariavelRiscoRepository.RetornarOpcaoPorOID(x.Opcao, x.OIDOpcao, x.OID, x.MobileID)).ToList();
                        }
                    }
                    // No saved rows gives null, not an empty list, so callers must check for null.
                    return null;
                }
                else if (!string.IsNullOrEmpty(AssessmentMobile))
                {
                    var dd = db.Table<WCMVariavelAssessment>().Where(y => y.Assessment == AssessmentMobile && y.Antes == true).ToList();

                    if (dd != null)
                    {

                        if (dd.Count > 0)
                        {

                            return dd.Select(x => OpcaoVariavelRiscoRepository.RetornarOpcaoPorOID(x.Opcao, x.OIDOpcao, x.OID, x.MobileID)).ToList();
                        }
                    }
                    return null;
                }
            }
            else {

                if (AssessmentOID > 0)
                {
                    var dd = db.Table<WCMVariavelAssessment>().Where(y => y.Assessment == AssessmentOIDCorreto && y.Antes == false).ToList();

                    if (dd != null)
                    {

                        if (dd.Count > 0)
                        {

                            return dd.Select(x => OpcaoVariavelRiscoRepository.RetornarOpcaoPorOID(x.Opcao, x.OIDOpcao, x.OID, x.MobileID)).ToList();
                        }
                    }
                    return null;
                }
                else if (!string.IsNullOrEmpty(AssessmentMobile))
                {
                    var dd = db.Table<WCMVariavelAssessment>().Where(y => y.Assessment == AssessmentMobile && y.Antes == false).ToList();

                    if (dd != null)
                    {

                        if (dd.Count > 0)
                        {

                            return dd.Select(x => OpcaoVariavelRiscoRepository.RetornarOpcaoPorOID(x.Opcao, x.OIDOpcao, x.OID, x.MobileID)).ToList();
                        }
                    }
                    return null;
                }
            }            

            // Also reached when the OID is not positive and the mobile ID is null or empty.
            return null;
        }

        public static List<VariavelCategoria> RetornarCategoria(int IDAssessment, string MobileAssessment, int Tipo, TipoControleAntesDepois TipoControle, List<VariavelCategoria> ListaCategoria)
        {
            // With no key at all, the caller's list comes back untouched.
            if (IDAssessment == 0 && string.IsNullOrEmpty(MobileAssessment)) {

                return ListaCategoria;
            }

            // A negative ID with an empty mobile ID skips both branches, and the list is returned
            // unchanged.
            if (IDAssessment > 0)
            {
                // The list is changed in place. The assessment key and before/after type are
                // stamped before any lookup, so they are set even when no saved options exist.
                ListaCategoria.ForEach(x => {

                    x.Assessment = IDAssessment.ToString();
                    x.TipoAvaliacao = TipoControle;

                });

                // Passes an empty mobile ID so the lookup uses the server OID.
                List<OpcaoVariavelRisco> Lista = RetornarWCMVariavelAssessment(IDAssessment, "", TipoControle);

                if (Lista == null || Lista.Count <= 0){

                    return ListaCategoria;
                }

                ListaCategoria.ForEach(x => {

                    // Each category takes the first saved option whose Variavel equals its own
                    // variable's OID; null entries are skipped.
                    x.Opcao = Lista.Where(y => y != null && y.Variavel == x.Variavel.OID).FirstOrDefault();
                    // A category with no saved option gets a blank option, so the next three
                    // assignments read its default fields instead of throwing on null.
                    x.Opcao = x.Opcao == null ? new OpcaoVariavelRisco() : x.Opcao;
                    x.MobileID = x.Opcao.MobileIDAssessment;
                    x.OID = x.Opcao.OIDServidorAssessment;
                    x.OIDAssesmentOpcao = x.Opcao.OIDAssessmentOpcao;
                });
            }
            else if (!string.IsNullOrEmpty(MobileAssessment))
            {
                // Same flow as the server-ID branch, keyed by the mobile assessment ID instead.
                ListaCategoria.ForEach(x => {

                        x.Assessment = MobileAssessment;
                        x.TipoAvaliacao = TipoControle;

                    });

                // Passes 0 as the OID so RetornarWCMVariavelAssessment falls through to the
                // mobile-ID query.
                List<OpcaoVariavelRisco> Lista = RetornarWCMVariavelAssessment(0, MobileAssessment, TipoControle);

                if (Lista == null || Lista.Count <= 0)
                {
                    return ListaCategoria;
                }

                ListaCategoria.ForEach(x => {

                    x.Opcao = Lista.Where(y => y != null && y.Variavel == x.Variavel.OID).FirstOrDefault();
                    x.Opcao = x.Opcao == null ? new OpcaoVariavelRisco() : x.Opcao;
                    x.MobileID = x.Opcao.MobileIDAssessment;
                    x.OID = x.Opcao.OIDServidorAssessment;
                    x.OIDAssesmentOpcao = x.Opcao.OIDAssessmentOpcao;
                });

            }

            // Returns the same list instance the caller passed in, now updated.
            return ListaCategoria;
        }
        
    }
}
