namespace CalleRo.PCL.Langs {
    using System.Reflection;
    
    
    /// <summary>
    ///   Uma classe de recurso de tipo de alta segurança, para pesquisar cadeias de caracteres localizadas etc.
    /// </summary>
    // Essa classe foi gerada automaticamente pela classe StronglyTypedResourceBuilder
    // através de uma ferramenta como ResGen ou Visual Studio.
    // Para adicionar ou remover um associado, edite o arquivo .ResX e execute ResGen novamente
    // com a opção /str ou recrie o projeto do VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resource_Russo {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resource_Russo() {
        }
        
        /// <summary>
        ///   Retorna a instância de ResourceManager armazenada em cache usada por essa classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CalleRo.PCL.Langs.Resource_Russo", typeof(Resource_Russo).GetTypeInfo().Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Substitui a propriedade CurrentUICulture do thread atual para todas as
        ///   pesquisas de recursos que estão usando esta classe de recurso de tipo de alta segurança.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AlteracaoSemSalvar {
            get {
                return ResourceManager.GetString("AlteracaoSemSalvar", resourceCulture);
            }
        }
        
        internal static string BotaoAlerta {
            get {
                return ResourceManager.GetString("BotaoAlerta", resourceCulture);
            }
        }
        
        internal static string BTNEnviar {
            get {
                return ResourceManager.GetString("BTNEnviar", resourceCulture);
            }
        }
        
        internal static string DeletarEvidencia {
            get {
                return ResourceManager.GetString("DeletarEvidencia", resourceCulture);
            }
        }
        
        internal static string DetalharIdiomaBtn {
            get {
                return ResourceManager.GetString("DetalharIdiomaBtn", resourceCulture);
            }
        }
        
        internal static string header_ListaMapeamento_TituloControles {
            get {
                return ResourceManager.GetString("header_ListaMapeamento_TituloControles", resourceCulture);
            }
        }
        
        internal static string header_ListaMapeamento_TituloProbabilidade {
            get {
                return ResourceManager.GetString("header_ListaMapeamento_TituloProbabilidade", resourceCulture);
            }
        }
        
        internal static string header_ListaMapeamento_TituloResultados {
            get {
                return ResourceManager.GetString("header_ListaMapeamento_TituloResultados", resourceCulture);
            }
        }
        
        internal static string header_ListaMapeamento_TituloSeveridade {
            get {
                return ResourceManager.GetString("header_ListaMapeamento_TituloSeveridade", resourceCulture);
            }
        }
        
        internal static string InternetOFF {
            get {
                return ResourceManager.GetString("InternetOFF", resourceCulture);
            }
        }
        
        internal static string InternetON {
            get {
                return ResourceManager.GetString("InternetON", resourceCulture);
            }
        }
        
        internal static string lbl_btAvaliacao {
            get {
                return ResourceManager.GetString("lbl_btAvaliacao", resourceCulture);
            }
        }
        
        internal static string lbl_btConforme {
            get {
                return ResourceManager.GetString("lbl_btConforme", resourceCulture);
            }
        }
        
        internal static string lbl_btConformeRestricoes {
            get {
                return ResourceManager.GetString("lbl_btConformeRestricoes", resourceCulture);
            }
        }
        
        internal static string lbl_btControle {
            get {
                return ResourceManager.GetString("lbl_btControle", resourceCulture);
            }
        }
        
        internal static string lbl_btMinhasAcoes {
            get {
                return ResourceManager.GetString("lbl_btMinhasAcoes", resourceCulture);
            }
        }
        
        internal static string lbl_btNaoConforme {
            get {
                return ResourceManager.GetString("lbl_btNaoConforme", resourceCulture);
            }
        }
        
        internal static string lbl_Controle_Qualidade {
            get {
                return ResourceManager.GetString("lbl_Controle_Qualidade", resourceCulture);
            }
        }
        
        internal static string lbl_Evidencia {
            get {
                return ResourceManager.GetString("lbl_Evidencia", resourceCulture);
            }
        }
        
        internal static string lbl_Mapeamento_Ambiente {
            get {
                return ResourceManager.GetString("lbl_Mapeamento_Ambiente", resourceCulture);
            }
        }
        
        internal static string lbl_Mapeamento_Ambientes {
            get {
                return ResourceManager.GetString("lbl_Mapeamento_Ambientes", resourceCulture);
            }
        }
        
        internal static string lbl_Mapeamento_CircunstanciasdaCondicaoPerigosa {
            get {
                return ResourceManager.GetString("lbl_Mapeamento_CircunstanciasdaCondicaoPerigosa", resourceCulture);
            }
        }
        
        internal static string lbl_Mapeamento_CondicaoPerigosa {
            get {
                return ResourceManager.GetString("lbl_Mapeamento_CondicaoPerigosa", resourceCulture);
            }
        }
        
        internal static string lbl_Mapeamento_CondicoesdeOperacao {
            get {
                return ResourceManager.GetString("lbl_Mapeamento_CondicoesdeOperacao", resourceCulture);
            }
        }
        
        internal static string lbl_Mapeamento_EnergiaEnvolvida {
            get {
                return ResourceManager.GetString("lbl_Mapeamento_EnergiaEnvolvida", resourceCulture);
            }
        }
        
        internal static string lbl_Mapeamento_EventoDesejado {
            get {
                return ResourceManager.GetString("lbl_Mapeamento_EventoDesejado", resourceCulture);
            }
        }
        
        internal static string lbl_Mapeamento_Evidencia1 {
            get {
                return ResourceManager.GetString("lbl_Mapeamento_Evidencia1", resourceCulture);
            }
        }
        
        internal static string lbl_Mapeamento_Evidencia2 {
            get {
                return ResourceManager.GetString("lbl_Mapeamento_Evidencia2", resourceCulture);
            }
        }
        
        internal static string lbl_Mapeamento_Evidencia3 {
            get {
                return ResourceManager.GetString("lbl_Mapeamento_Evidencia3", resourceCulture);
            }
        }
        
        internal static string lbl_Mapeamento_Incidencia {
            get {
                return ResourceManager.GetString("lbl_Mapeamento_Incidencia", resourceCulture);
            }
        }
        
        internal static string lbl_Mapeamento_LesaoouDano {
            get {
                return ResourceManager.GetString("lbl_Mapeamento_LesaoouDano", resourceCulture);
            }
        }
        
        internal static string lbl_Mapeamento_OrigemdaCondicaoPerigosa {
            get {
                return ResourceManager.GetString("lbl_Mapeamento_OrigemdaCondicaoPerigosa", resourceCulture);
            }
        }
        
        internal static string lbl_Mapeamento_Temporabilidade {
            get {
                return ResourceManager.GetString("lbl_Mapeamento_Temporabilidade", resourceCulture);
            }
        }
        
        internal static string lbl_Mapeamento_TipodeAvaliacaodeExposicao {
            get {
                return ResourceManager.GetString("lbl_Mapeamento_TipodeAvaliacaodeExposicao", resourceCulture);
            }
        }
        
        internal static string lbl_Menu_TituloMenu {
            get {
                return ResourceManager.GetString("lbl_Menu_TituloMenu", resourceCulture);
            }
        }
        
        internal static string lblAmbiente {
            get {
                return ResourceManager.GetString("lblAmbiente", resourceCulture);
            }
        }
        
        internal static string LBLAntes {
            get {
                return ResourceManager.GetString("LBLAntes", resourceCulture);
            }
        }
        
        internal static string LBLAplicavel {
            get {
                return ResourceManager.GetString("LBLAplicavel", resourceCulture);
            }
        }
        
        internal static string lblAvaliacao {
            get {
                return ResourceManager.GetString("lblAvaliacao", resourceCulture);
            }
        }
        
        internal static string lblAvaliarTabTitle {
            get {
                return ResourceManager.GetString("lblAvaliarTabTitle", resourceCulture);
            }
        }
        
        internal static string lblCamera {
            get {
                return ResourceManager.GetString("lblCamera", resourceCulture);
            }
        }
        
        internal static string lblCancelar {
            get {
                return ResourceManager.GetString("lblCancelar", resourceCulture);
            }
        }
        
        internal static string lblcapturarEvidencia1 {
            get {
                return ResourceManager.GetString("lblcapturarEvidencia1", resourceCulture);
            }
        }
        
        internal static string lblcapturarEvidencia2 {
            get {
                return ResourceManager.GetString("lblcapturarEvidencia2", resourceCulture);
            }
        }
        
        internal static string lblcapturarEvidencia3 {
            get {
                return ResourceManager.GetString("lblcapturarEvidencia3", resourceCulture);
            }
        }
        
        internal static string lblCircunstancia {
            get {
                return ResourceManager.GetString("lblCircunstancia", resourceCulture);
            }
        }
        
        internal static string lblClonar {
            get {
                return ResourceManager.GetString("lblClonar", resourceCulture);
            }
        }
        
        internal static string lblCondicaoPerigosa {
            get {
                return ResourceManager.GetString("lblCondicaoPerigosa", resourceCulture);
            }
        }
        
        internal static string lblConsultas {
            get {
                return ResourceManager.GetString("lblConsultas", resourceCulture);
            }
        }
        
        internal static string LBLContato {
            get {
                return ResourceManager.GetString("LBLContato", resourceCulture);
            }
        }
        
        internal static string LBLContraMedidas {
            get {
                return ResourceManager.GetString("LBLContraMedidas", resourceCulture);
            }
        }
        
        internal static string lblControlesTabTitle {
            get {
                return ResourceManager.GetString("lblControlesTabTitle", resourceCulture);
            }
        }
        
        internal static string lblDeletarMapeamento {
            get {
                return ResourceManager.GetString("lblDeletarMapeamento", resourceCulture);
            }
        }
        
        internal static string LBLDepois {
            get {
                return ResourceManager.GetString("LBLDepois", resourceCulture);
            }
        }
        
        internal static string lblDiponivelStore {
            get {
                return ResourceManager.GetString("lblDiponivelStore", resourceCulture);
            }
        }
        
        internal static string LBLEmail {
            get {
                return ResourceManager.GetString("LBLEmail", resourceCulture);
            }
        }
        
        internal static string lblEvolucao {
            get {
                return ResourceManager.GetString("lblEvolucao", resourceCulture);
            }
        }
        
        internal static string lblEvolucao_Risco {
            get {
                return ResourceManager.GetString("lblEvolucao_Risco", resourceCulture);
            }
        }
        
        internal static string lblExcluir {
            get {
                return ResourceManager.GetString("lblExcluir", resourceCulture);
            }
        }
        
        internal static string LBLExplicacao {
            get {
                return ResourceManager.GetString("LBLExplicacao", resourceCulture);
            }
        }
        
        internal static string lblExposicao {
            get {
                return ResourceManager.GetString("lblExposicao", resourceCulture);
            }
        }
        
        internal static string lblFator_Risco {
            get {
                return ResourceManager.GetString("lblFator_Risco", resourceCulture);
            }
        }
        
        internal static string lblGaleria {
            get {
                return ResourceManager.GetString("lblGaleria", resourceCulture);
            }
        }
        
        internal static string lblHierarquia {
            get {
                return ResourceManager.GetString("lblHierarquia", resourceCulture);
            }
        }
        
        internal static string lblJustificativaAlteracao {
            get {
                return ResourceManager.GetString("lblJustificativaAlteracao", resourceCulture);
            }
        }
        
        internal static string lblLastSync {
            get {
                return ResourceManager.GetString("lblLastSync", resourceCulture);
            }
        }
        
        internal static string lblLegenda {
            get {
                return ResourceManager.GetString("lblLegenda", resourceCulture);
            }
        }
        
        internal static string lblLegenda_Ambiente {
            get {
                return ResourceManager.GetString("lblLegenda_Ambiente", resourceCulture);
            }
        }
        
        internal static string lblLegenda_CondicaoPerigosa {
            get {
                return ResourceManager.GetString("lblLegenda_CondicaoPerigosa", resourceCulture);
            }
        }
        
        internal static string lblLegenda_EventoIndesejado {
            get {
                return ResourceManager.GetString("lblLegenda_EventoIndesejado", resourceCulture);
            }
        }
        
        internal static string lblLegenda_Hierarquia {
            get {
                return ResourceManager.GetString("lblLegenda_Hierarquia", resourceCulture);
            }
        }
        
        internal static string lblLegenda_Unidade {
            get {
                return ResourceManager.GetString("lblLegenda_Unidade", resourceCulture);
            }
        }
        
        internal static string lbllist_Avaliar_ClassedeProbabilidade {
            get {
                return ResourceManager.GetString("lbllist_Avaliar_ClassedeProbabilidade", resourceCulture);
            }
        }
        
        internal static string lbllist_Avaliar_ClassedeSeveridade {
            get {
                return ResourceManager.GetString("lbllist_Avaliar_ClassedeSeveridade", resourceCulture);
            }
        }
        
        internal static string lbllist1_Avaliar_IntensidadeExposicao {
            get {
                return ResourceManager.GetString("lbllist1_Avaliar_IntensidadeExposicao", resourceCulture);
            }
        }
        
        internal static string lblLoginMensagem1 {
            get {
                return ResourceManager.GetString("lblLoginMensagem1", resourceCulture);
            }
        }
        
        internal static string lblLoginMensagem2 {
            get {
                return ResourceManager.GetString("lblLoginMensagem2", resourceCulture);
            }
        }
        
        internal static string lblManutencao {
            get {
                return ResourceManager.GetString("lblManutencao", resourceCulture);
            }
        }
        
        internal static string lblMapeamento_Ambiente {
            get {
                return ResourceManager.GetString("lblMapeamento_Ambiente", resourceCulture);
            }
        }
        
        internal static string lblMapearTabTitle {
            get {
                return ResourceManager.GetString("lblMapearTabTitle", resourceCulture);
            }
        }
        
        internal static string lblMatriz {
            get {
                return ResourceManager.GetString("lblMatriz", resourceCulture);
            }
        }
        
        internal static string lblMensagemLogin {
            get {
                return ResourceManager.GetString("lblMensagemLogin", resourceCulture);
            }
        }
        
        internal static string lblMes_1 {
            get {
                return ResourceManager.GetString("lblMes_1", resourceCulture);
            }
        }
        
        internal static string lblMes_10 {
            get {
                return ResourceManager.GetString("lblMes_10", resourceCulture);
            }
        }
        
        internal static string lblMes_11 {
            get {
                return ResourceManager.GetString("lblMes_11", resourceCulture);
            }
        }
        
        internal static string lblMes_12 {
            get {
                return ResourceManager.GetString("lblMes_12", resourceCulture);
            }
        }
        
        internal static string lblMes_2 {
            get {
                return ResourceManager.GetString("lblMes_2", resourceCulture);
            }
        }
        
        internal static string lblMes_3 {
            get {
                return ResourceManager.GetString("lblMes_3", resourceCulture);
            }
        }
        
        internal static string lblMes_4 {
            get {
                return ResourceManager.GetString("lblMes_4", resourceCulture);
            }
        }
        
        internal static string lblMes_5 {
            get {
                return ResourceManager.GetString("lblMes_5", resourceCulture);
            }
        }
        
        internal static string lblMes_6 {
            get {
                return ResourceManager.GetString("lblMes_6", resourceCulture);
            }
        }
        
        internal static string lblMes_7 {
            get {
                return ResourceManager.GetString("lblMes_7", resourceCulture);
            }
        }
        
        internal static string lblMes_8 {
            get {
                return ResourceManager.GetString("lblMes_8", resourceCulture);
            }
        }
        
        internal static string lblMes_9 {
            get {
                return ResourceManager.GetString("lblMes_9", resourceCulture);
            }
        }
        
        internal static string lblModoCaptura2 {
            get {
                return ResourceManager.GetString("lblModoCaptura2", resourceCulture);
            }
        }
        
        internal static string lblModoCapturaImagem {
            get {
                return ResourceManager.GetString("lblModoCapturaImagem", resourceCulture);
            }
        }
        
        internal static string LBLMotivo {
            get {
                return ResourceManager.GetString("LBLMotivo", resourceCulture);
            }
        }
        
        internal static string lblNeverSynced {
            get {
                return ResourceManager.GetString("lblNeverSynced", resourceCulture);
            }
        }
        
        internal static string LBLNome {
            get {
                return ResourceManager.GetString("LBLNome", resourceCulture);
            }
        }
        
        internal static string lblNumeroPessoas {
            get {
                return ResourceManager.GetString("lblNumeroPessoas", resourceCulture);
            }
        }
        
        internal static string lblOpcoes {
            get {
                return ResourceManager.GetString("lblOpcoes", resourceCulture);
            }
        }
        
        internal static string lblPermissoesAlteradas {
            get {
                return ResourceManager.GetString("lblPermissoesAlteradas", resourceCulture);
            }
        }
        
        internal static string LBLPreenchimento {
            get {
                return ResourceManager.GetString("LBLPreenchimento", resourceCulture);
            }
        }
        
        internal static string LBLProblema {
            get {
                return ResourceManager.GetString("LBLProblema", resourceCulture);
            }
        }
        
        internal static string LBLReferencia {
            get {
                return ResourceManager.GetString("LBLReferencia", resourceCulture);
            }
        }
        
        internal static string lblRisco {
            get {
                return ResourceManager.GetString("lblRisco", resourceCulture);
            }
        }
        
        internal static string lblSelecionarQualidade {
            get {
                return ResourceManager.GetString("lblSelecionarQualidade", resourceCulture);
            }
        }
        
        internal static string lblSendingData {
            get {
                return ResourceManager.GetString("lblSendingData", resourceCulture);
            }
        }
        
        internal static string lblSyncCompleted {
            get {
                return ResourceManager.GetString("lblSyncCompleted", resourceCulture);
            }
        }
        
        internal static string lblSyncing {
            get {
                return ResourceManager.GetString("lblSyncing", resourceCulture);
            }
        }
        
        internal static string lblSyncingError {
            get {
                return ResourceManager.GetString("lblSyncingError", resourceCulture);
            }
        }
        
        internal static string lblSyncingWait {
            get {
                return ResourceManager.GetString("lblSyncingWait", resourceCulture);
            }
        }
        
        internal static string lblSyncWait {
            get {
                return ResourceManager.GetString("lblSyncWait", resourceCulture);
            }
        }
        
        internal static string lblTente_Mais_Tarde {
            get {
                return ResourceManager.GetString("lblTente_Mais_Tarde", resourceCulture);
            }
        }
        
        internal static string LBLTituloQualiQuanti {
            get {
                return ResourceManager.GetString("LBLTituloQualiQuanti", resourceCulture);
            }
        }
        
        internal static string LBLUltimaAlteracao {
            get {
                return ResourceManager.GetString("LBLUltimaAlteracao", resourceCulture);
            }
        }
        
        internal static string lblUnidade {
            get {
                return ResourceManager.GetString("lblUnidade", resourceCulture);
            }
        }
        
        internal static string LOGIN_BOTAOOK {
            get {
                return ResourceManager.GetString("LOGIN_BOTAOOK", resourceCulture);
            }
        }
        
        internal static string LOGIN_COORDENADASINVALIDAS {
            get {
                return ResourceManager.GetString("LOGIN_COORDENADASINVALIDAS", resourceCulture);
            }
        }
        
        internal static string LOGIN_CREDENCIAISINVALIDAS {
            get {
                return ResourceManager.GetString("LOGIN_CREDENCIAISINVALIDAS", resourceCulture);
            }
        }
        
        internal static string LOGIN_CREDENCIAISVAZIAS {
            get {
                return ResourceManager.GetString("LOGIN_CREDENCIAISVAZIAS", resourceCulture);
            }
        }
        
        internal static string LOGIN_DADOS_PENDENTES {
            get {
                return ResourceManager.GetString("LOGIN_DADOS_PENDENTES", resourceCulture);
            }
        }
        
        internal static string LOGIN_ERROCARREGARDADOS {
            get {
                return ResourceManager.GetString("LOGIN_ERROCARREGARDADOS", resourceCulture);
            }
        }
        
        internal static string LOGIN_FORMATOCREDENCIAISINVALIDO {
            get {
                return ResourceManager.GetString("LOGIN_FORMATOCREDENCIAISINVALIDO", resourceCulture);
            }
        }
        
        internal static string LOGIN_TENTATIVASEXCEDIDAS {
            get {
                return ResourceManager.GetString("LOGIN_TENTATIVASEXCEDIDAS", resourceCulture);
            }
        }
        
        internal static string LOGIN_TITULO_ERRO {
            get {
                return ResourceManager.GetString("LOGIN_TITULO_ERRO", resourceCulture);
            }
        }
        
        internal static string LOGIN_TROCA_USUARIO {
            get {
                return ResourceManager.GetString("LOGIN_TROCA_USUARIO", resourceCulture);
            }
        }
        
        internal static string LOGIN_USERNAMEREPETIDO {
            get {
                return ResourceManager.GetString("LOGIN_USERNAMEREPETIDO", resourceCulture);
            }
        }
        
        internal static string LOGIN_USERNAMEVAZIO {
            get {
                return ResourceManager.GetString("LOGIN_USERNAMEVAZIO", resourceCulture);
            }
        }
        
        internal static string LOGIN_USUARIONAOENCONTRADO {
            get {
                return ResourceManager.GetString("LOGIN_USUARIONAOENCONTRADO", resourceCulture);
            }
        }
        
        internal static string Maximototal {
            get {
                return ResourceManager.GetString("Maximototal", resourceCulture);
            }
        }
        
        internal static string MensagemClonagemConcluido {
            get {
                return ResourceManager.GetString("MensagemClonagemConcluido", resourceCulture);
            }
        }
        
        internal static string MensagemClonagemConfirmaca {
            get {
                return ResourceManager.GetString("MensagemClonagemConfirmaca", resourceCulture);
            }
        }
        
        internal static string MensagemClonagemErro {
            get {
                return ResourceManager.GetString("MensagemClonagemErro", resourceCulture);
            }
        }
        
        internal static string menu_configurar {
            get {
                return ResourceManager.GetString("menu_configurar", resourceCulture);
            }
        }
        
        internal static string menu_inicio {
            get {
                return ResourceManager.GetString("menu_inicio", resourceCulture);
            }
        }
        
        internal static string menu_relatarProblema {
            get {
                return ResourceManager.GetString("menu_relatarProblema", resourceCulture);
            }
        }
        
        internal static string menu_sair {
            get {
                return ResourceManager.GetString("menu_sair", resourceCulture);
            }
        }
        
        internal static string ModeloAssessment {
            get {
                return ResourceManager.GetString("ModeloAssessment", resourceCulture);
            }
        }
        
        internal static string ModeloPrediction {
            get {
                return ResourceManager.GetString("ModeloPrediction", resourceCulture);
            }
        }
        
        internal static string ModeloRLAPA {
            get {
                return ResourceManager.GetString("ModeloRLAPA", resourceCulture);
            }
        }
        
        internal static string MsgAcessoInternet {
            get {
                return ResourceManager.GetString("MsgAcessoInternet", resourceCulture);
            }
        }
        
        internal static string MsgAcessoInternetLogin {
            get {
                return ResourceManager.GetString("MsgAcessoInternetLogin", resourceCulture);
            }
        }
        
        internal static string MSGErroAoUsuarioEnvioTicket {
            get {
                return ResourceManager.GetString("MSGErroAoUsuarioEnvioTicket", resourceCulture);
            }
        }
        
        internal static string MsgErroNumPessoasIncorreto {
            get {
                return ResourceManager.GetString("MsgErroNumPessoasIncorreto", resourceCulture);
            }
        }
        
        internal static string MsgErroObjetoIncompleto {
            get {
                return ResourceManager.GetString("MsgErroObjetoIncompleto", resourceCulture);
            }
        }
        
        internal static string MsgErroTarefaAssociadaProcesso {
            get {
                return ResourceManager.GetString("MsgErroTarefaAssociadaProcesso", resourceCulture);
            }
        }
        
        internal static string MsgErroTarefaExistente {
            get {
                return ResourceManager.GetString("MsgErroTarefaExistente", resourceCulture);
            }
        }
        
        internal static string MSGSemControleSelecionado {
            get {
                return ResourceManager.GetString("MSGSemControleSelecionado", resourceCulture);
            }
        }
        
        internal static string MSGSemQualidadeSelecionado {
            get {
                return ResourceManager.GetString("MSGSemQualidadeSelecionado", resourceCulture);
            }
        }
        
        internal static string naoalerta {
            get {
                return ResourceManager.GetString("naoalerta", resourceCulture);
            }
        }
        
        internal static string NecessarioNetVizualizar {
            get {
                return ResourceManager.GetString("NecessarioNetVizualizar", resourceCulture);
            }
        }
        
        internal static string PlanoAcao {
            get {
                return ResourceManager.GetString("PlanoAcao", resourceCulture);
            }
        }
        
        internal static string Riscototal {
            get {
                return ResourceManager.GetString("Riscototal", resourceCulture);
            }
        }
        
        internal static string SalvandoDados {
            get {
                return ResourceManager.GetString("SalvandoDados", resourceCulture);
            }
        }
        
        internal static string Salvar {
            get {
                return ResourceManager.GetString("Salvar", resourceCulture);
            }
        }
        
        internal static string simalerta {
            get {
                return ResourceManager.GetString("simalerta", resourceCulture);
            }
        }
        
        internal static string TarefaCaracterizacao {
            get {
                return ResourceManager.GetString("TarefaCaracterizacao", resourceCulture);
            }
        }
        
        internal static string tblhead_ListaMapeamento_TituloColuna0 {
            get {
                return ResourceManager.GetString("tblhead_ListaMapeamento_TituloColuna0", resourceCulture);
            }
        }
        
        internal static string tblhead_ListaMapeamento_TituloColuna1 {
            get {
                return ResourceManager.GetString("tblhead_ListaMapeamento_TituloColuna1", resourceCulture);
            }
        }
        
        internal static string tblhead_ListaMapeamento_TituloColuna10 {
            get {
                return ResourceManager.GetString("tblhead_ListaMapeamento_TituloColuna10", resourceCulture);
            }
        }
        
        internal static string tblhead_ListaMapeamento_TituloColuna11 {
            get {
                return ResourceManager.GetString("tblhead_ListaMapeamento_TituloColuna11", resourceCulture);
            }
        }
        
        internal static string tblhead_ListaMapeamento_TituloColuna12 {
            get {
                return ResourceManager.GetString("tblhead_ListaMapeamento_TituloColuna12", resourceCulture);
            }
        }
        
        internal static string tblhead_ListaMapeamento_TituloColuna13 {
            get {
                return ResourceManager.GetString("tblhead_ListaMapeamento_TituloColuna13", resourceCulture);
            }
        }
        
        internal static string tblhead_ListaMapeamento_TituloColuna14 {
            get {
                return ResourceManager.GetString("tblhead_ListaMapeamento_TituloColuna14", resourceCulture);
            }
        }
        
        internal static string tblhead_ListaMapeamento_TituloColuna15 {
            get {
                return ResourceManager.GetString("tblhead_ListaMapeamento_TituloColuna15", resourceCulture);
            }
        }
        
        internal static string tblhead_ListaMapeamento_TituloColuna2 {
            get {
                return ResourceManager.GetString("tblhead_ListaMapeamento_TituloColuna2", resourceCulture);
            }
        }
        
        internal static string tblhead_ListaMapeamento_TituloColuna26 {
            get {
                return ResourceManager.GetString("tblhead_ListaMapeamento_TituloColuna26", resourceCulture);
            }
        }
        
        internal static string tblhead_ListaMapeamento_TituloColuna27 {
            get {
                return ResourceManager.GetString("tblhead_ListaMapeamento_TituloColuna27", resourceCulture);
            }
        }
        
        internal static string tblhead_ListaMapeamento_TituloColuna28 {
            get {
                return ResourceManager.GetString("tblhead_ListaMapeamento_TituloColuna28", resourceCulture);
            }
        }
        
        internal static string tblhead_ListaMapeamento_TituloColuna29 {
            get {
                return ResourceManager.GetString("tblhead_ListaMapeamento_TituloColuna29", resourceCulture);
            }
        }
        
        internal static string tblhead_ListaMapeamento_TituloColuna3 {
            get {
                return ResourceManager.GetString("tblhead_ListaMapeamento_TituloColuna3", resourceCulture);
            }
        }
        
        internal static string tblhead_ListaMapeamento_TituloColuna30 {
            get {
                return ResourceManager.GetString("tblhead_ListaMapeamento_TituloColuna30", resourceCulture);
            }
        }
        
        internal static string tblhead_ListaMapeamento_TituloColuna31 {
            get {
                return ResourceManager.GetString("tblhead_ListaMapeamento_TituloColuna31", resourceCulture);
            }
        }
        
        internal static string tblhead_ListaMapeamento_TituloColuna32 {
            get {
                return ResourceManager.GetString("tblhead_ListaMapeamento_TituloColuna32", resourceCulture);
            }
        }
        
        internal static string tblhead_ListaMapeamento_TituloColuna33 {
            get {
                return ResourceManager.GetString("tblhead_ListaMapeamento_TituloColuna33", resourceCulture);
            }
        }
        
        internal static string tblhead_ListaMapeamento_TituloColuna34 {
            get {
                return ResourceManager.GetString("tblhead_ListaMapeamento_TituloColuna34", resourceCulture);
            }
        }
        
        internal static string tblhead_ListaMapeamento_TituloColuna35 {
            get {
                return ResourceManager.GetString("tblhead_ListaMapeamento_TituloColuna35", resourceCulture);
            }
        }
        
        internal static string tblhead_ListaMapeamento_TituloColuna36 {
            get {
                return ResourceManager.GetString("tblhead_ListaMapeamento_TituloColuna36", resourceCulture);
            }
        }
        
        internal static string tblhead_ListaMapeamento_TituloColuna37 {
            get {
                return ResourceManager.GetString("tblhead_ListaMapeamento_TituloColuna37", resourceCulture);
            }
        }
        
        internal static string tblhead_ListaMapeamento_TituloColuna38 {
            get {
                return ResourceManager.GetString("tblhead_ListaMapeamento_TituloColuna38", resourceCulture);
            }
        }
        
        internal static string tblhead_ListaMapeamento_TituloColuna39 {
            get {
                return ResourceManager.GetString("tblhead_ListaMapeamento_TituloColuna39", resourceCulture);
            }
        }
        
        internal static string tblhead_ListaMapeamento_TituloColuna4 {
            get {
                return ResourceManager.GetString("tblhead_ListaMapeamento_TituloColuna4", resourceCulture);
            }
        }
        
        internal static string tblhead_ListaMapeamento_TituloColuna5 {
            get {
                return ResourceManager.GetString("tblhead_ListaMapeamento_TituloColuna5", resourceCulture);
            }
        }
        
        internal static string tblhead_ListaMapeamento_TituloColuna6 {
            get {
                return ResourceManager.GetString("tblhead_ListaMapeamento_TituloColuna6", resourceCulture);
            }
        }
        
        internal static string tblhead_ListaMapeamento_TituloColuna7 {
            get {
                return ResourceManager.GetString("tblhead_ListaMapeamento_TituloColuna7", resourceCulture);
            }
        }
        
        internal static string tblhead_ListaMapeamento_TituloColuna8 {
            get {
                return ResourceManager.GetString("tblhead_ListaMapeamento_TituloColuna8", resourceCulture);
            }
        }
        
        internal static string tblhead_ListaMapeamento_TituloColuna9 {
            get {
                return ResourceManager.GetString("tblhead_ListaMapeamento_TituloColuna9", resourceCulture);
            }
        }
        
        internal static string TituloAlerta {
            get {
                return ResourceManager.GetString("TituloAlerta", resourceCulture);
            }
        }
        
        internal static string TituloControles {
            get {
                return ResourceManager.GetString("TituloControles", resourceCulture);
            }
        }
        
        internal static string TituloDetalhe {
            get {
                return ResourceManager.GetString("TituloDetalhe", resourceCulture);
            }
        }
        
        internal static string TituloRisco {
            get {
                return ResourceManager.GetString("TituloRisco", resourceCulture);
            }
        }
        
        internal static string txtSenhaPlaceHolder {
            get {
                return ResourceManager.GetString("txtSenhaPlaceHolder", resourceCulture);
            }
        }
        
        internal static string txtSessaoExpira {
            get {
                return ResourceManager.GetString("txtSessaoExpira", resourceCulture);
            }
        }
        
        internal static string txtSessaoExpirada {
            get {
                return ResourceManager.GetString("txtSessaoExpirada", resourceCulture);
            }
        }
        
        internal static string txtTarefasNaoSequenciadas {
            get {
                return ResourceManager.GetString("txtTarefasNaoSequenciadas", resourceCulture);
            }
        }
        
        internal static string txtUsuarioPlaceHolder {
            get {
                return ResourceManager.GetString("txtUsuarioPlaceHolder", resourceCulture);
            }
        }
    }
}
