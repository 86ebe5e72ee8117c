/*
 * Builds and manages the controls checklist for one WCM unit. ConstruirTela reads the control
 * categories, the controls and the unit's saved assessments from repositories. For each category
 * it lays out a header, then one row per control with an Antes and a Depois toggle button. Each
 * row's first label keeps in its Tag the ControleTarefaAssessment that the toggles edit. ListStack
 * holds every row, so tap handling and RetornarDadosModificados can find rows by ClassId and read
 * their children by position. Callers read the edited records and the two text fields back through
 * the getters, and gate editing with LockUnlockControls or AlterarPermissaoDeAvaliar; the page
 * starts locked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalleRo.PCL.Langs;
using CalleRo.PCL.Banco.Repositorios;
using CalleRo.Domain.Entidades;
using CalleRo.Domain.Enums;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Pages.TabsWCM
{
    public partial class ControlesWCMPage : ContentPage
    {
        /// <summary>
        /// Unit passed to ConstruirTela; its OID becomes the Tarefa of any assessment record
        /// created for a control that has no saved record.
        /// </summary>
        private Unidade UnidadeSelecionada { get; set; }
        /// <summary>
        /// Every control row built by ConstruirTela, in display order; each row's children are, by
        /// index, the record-carrying label (0), the Antes button (1), the divider (2) and the
        /// Depois button (3), and AlterarAvaliacaoControle and RetornarDadosModificados rely on
        /// this layout.
        /// </summary>
        private List<StackLayout> ListStack { get; set; }
        public bool PermissaoAlteracao { get; set; }

        public ControlesWCMPage()
        {
            InitializeComponent();
            ListStack = new List<StackLayout>();
            NavigationPage.SetBackButtonTitle(this, "");

            // Starts with inputs disabled and the checklist dimmed, so nothing is editable until a
            // caller unlocks the page.
            LockUnlockControls(false);
        }

        private void ControleAvaliado_Click(object sender, EventArgs e)
        {
            // Every Antes and Depois button routes its tap here; the sender is the tapped
            // CalleRoLabelBorder.
            CalleRoLabelBorder ControleSelecionado = sender as CalleRoLabelBorder;
            // Toggles the state: an evaluated button becomes not evaluated, and the reverse.
            AlterarAvaliacaoControle(ControleSelecionado, ControleSelecionado.Avaliado == true ? false : true);
        }
        /// <summary>
        /// Sets a button's evaluated state and recolors it (green with OK, or grey with -). It
        /// marks the button modified and writes the value into the Antes or Depois field of the
        /// record in its row's label Tag, chosen by the button's Tipo.
        /// </summary>
        public void AlterarAvaliacaoControle(CalleRoLabelBorder BotaoAvaliado, bool Existente)
        {
            // Finds the row whose ClassId (the control OID) matches the button's and takes its
            // first child, the label holding the record; indexing [0] expects ConstruirTela to
            // have added that row.
            CalleRoLabel LabelBind = (ListStack.Where(x => x.ClassId == BotaoAvaliado.ClassId).ToList())[0].Children[0] as CalleRoLabel;

            BotaoAvaliado.CurvedBackgroundColor = Existente ? Color.FromHex("008100") : Color.FromHex("D3D3D3");
            BotaoAvaliado.Text = Existente ? "OK" : "-";
            BotaoAvaliado.Avaliado = Existente;

            // Once set, the flag stays Modificado even if the user toggles back, so the row is
            // still returned by RetornarDadosModificados.
            BotaoAvaliado.TipoModificado = TipoModificado.Modificado;

            if (BotaoAvaliado.Tipo == TipoControleAntesDepois.Antes)
            {
                (LabelBind.Tag as ControleTarefaAssessment).Antes = Existente;
            }
            else
            {
                (LabelBind.Tag as ControleTarefaAssessment).Depois = Existente;
            }

            // A record without a MobileID gets a new GUID on its first change; a record that
            // already has one keeps its value.
            string MobileIDString = (LabelBind.Tag as ControleTarefaAssessment).MobileID;

            (LabelBind.Tag as ControleTarefaAssessment).MobileID = string.IsNullOrEmpty(MobileIDString) ? Guid.NewGuid().ToString() : MobileIDString;
        }
        /// <summary>
        /// Appends the checklist for the given unit to StkControles and ListStack, and fills the
        /// two text fields from its TarefaWCM.
        /// </summary>
        public void ConstruirTela(Unidade Unidade)
        {
            UnidadeSelecionada = Unidade;
            TXTContraMedidas.Text = Unidade.TarefaWCM.DescricaoMedidasControle;
            TXTPlanoDeAcao.Text = Unidade.TarefaWCM.PlanoAcao;

            // With no categories, the text fields are filled but no rows are built.
            List<CategoriasControle> Categorias = CategoriasControleRepository.RetornarCategoriaControleTipo(false, false, true);

            if (Categorias == null || Categorias.Count == 0)
            {
                return;
            }

            // The second OrderBy sets the final order, by Descricao; because LINQ ordering is
            // stable, Sequencia only decides between categories with equal descriptions.
            List<CategoriasControle> CategoriaOrdenada = Categorias.OrderBy(x => x.Sequencia).OrderBy(y => y.Descricao).ToList();

            List<Controle> ControlesFluxo = ControleRepository.GetControlesAssessment();
            // Saved assessment records for this unit, looked up by OID and MobileID; the result
            // may be null or empty.
            List<ControleTarefaAssessment> ControlesUnidades = WCMRepository.RetornarAssessmentControleWCMPorID(Unidade.OID, Unidade.MobileID);
            // Running count over all categories, so AutomationIds stay unique across the page; for
            // example, the third control overall gets BtnAntes3 and BtnDepois3.
            int cont = 0;
            foreach (CategoriasControle CatControle in CategoriaOrdenada)
            {
                // Categories with no controls get no header.
                List<Controle> ControlesCategoria = ControlesFluxo.Where(x => x.Categoria == CatControle.OID).ToList();
                if (ControlesCategoria == null || ControlesCategoria.Count == 0)
                {
                    continue;
                }

                ControlesCategoria = ControlesCategoria.OrderBy(x => x.Descricao).ToList();

                var ViewCategoria = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 50,
                    Spacing = 0,
                    BackgroundColor = Color.FromHex("#4473C5")
                };

                CalleRoLabel LabelCat = new CalleRoLabel
                {
                    Text = CatControle.Descricao,
                    FontSize = 15,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.WordWrap
                };

                ViewCategoria.Children.Add(LabelCat);
                StkControles.Children.Add(ViewCategoria);

                foreach (Controle Controle in ControlesCategoria)
                {
                    cont++;
                    // Saved records for this control: null when the unit has no saved records at
                    // all, otherwise a list that may be empty; each later check covers both cases.
                    List<ControleTarefaAssessment> ControleDaTarefa = ControlesUnidades != null && ControlesUnidades.Count > 0 ? ControlesUnidades.Where(x => x.Controle == Controle.OID).ToList() : null;

                    var StkControle = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest = 30,
                        ClassId = Controle.OID.ToString(),
                        Padding = new Thickness(0, 0, 20, 0),
                        Spacing = 0
                    };

                    // The Tag holds the first saved record for the control, or a new record when
                    // none exists; the new record is tied to the control and unit and stamped with
                    // the current UTC time.
                    CalleRoLabel LabelControle = new CalleRoLabel
                    {
                        Text = Controle.Descricao,
                        FontSize = 12,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalOptions = LayoutOptions.Center,
                        ClassId = Controle.OID.ToString(),
                        WidthRequest = 90,
                        LineBreakMode = LineBreakMode.WordWrap,
                        Margin = new Thickness(20, 0, 0, 0),
                        Tag = ControleDaTarefa != null && ControleDaTarefa.Count() > 0 ? ControleDaTarefa[0] : new ControleTarefaAssessment() { Controle = Controle.OID, Tarefa = UnidadeSelecionada.OID.ToString(), SYNC_DATE = DateTime.UtcNow }
                    };

                    // Button state mirrors the saved Antes value: OK on green when true, - on grey
                    // otherwise. TipoModificado starts as unmodified, so rows the user never
                    // touches are not returned.
                    CalleRoLabelBorder btnAntes = new CalleRoLabelBorder
                    {
                        Text = ControleDaTarefa != null && ControleDaTarefa.Count() > 0 && ControleDaTarefa[0].Antes == true ? "OK" : "-",
                        TextColor = Color.White,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        FontSize = 13,
                        HeightRequest = 30,
                        WidthRequest = 60,
                        CurvedBackgroundColor = ControleDaTarefa != null && ControleDaTarefa.Count() > 0 && ControleDaTarefa[0].Antes == true ? Color.FromHex("008100") : Color.FromHex("D3D3D3"),
                        CurvedCornerRadius = 10,
                        VerticalOptions = LayoutOptions.Center,
                        ClassId = Controle.OID.ToString(),
                        Avaliado = ControleDaTarefa != null && ControleDaTarefa.Count() > 0 && ControleDaTarefa[0].Antes,
                        AutomationId = "BtnAntes" + cont.ToString(),
                        Tipo = TipoControleAntesDepois.Antes,
                        TipoModificado = TipoModificado.NaoModificado
                    };

                    // Same construction as btnAntes, but driven by the saved Depois value.
                    CalleRoLabelBorder btnDepois = new CalleRoLabelBorder
                    {
                        Text = ControleDaTarefa != null && ControleDaTarefa.Count() > 0 && ControleDaTarefa[0].Depois == true ? "OK" : "-",
                        TextColor = Color.White,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        FontSize = 13,
                        HeightRequest = 30,
                        WidthRequest = 60,
                        CurvedBackgroundColor = ControleDaTarefa != null && ControleDaTarefa.Count() > 0 && ControleDaTarefa[0].Depois == true ? Color.FromHex("008100") : Color.FromHex("D3D3D3"),
                        CurvedCornerRadius = 10,
                        VerticalOptions = LayoutOptions.Center,
                        ClassId = Controle.OID.ToString(),
                        Avaliado = ControleDaTarefa != null && ControleDaTarefa.Count() > 0 && ControleDaTarefa[0].Depois,
                        AutomationId = "BtnDepois" + cont.ToString(),
                        Tipo = TipoControleAntesDepois.Depois,
                        TipoModificado = TipoModificado.NaoModificado
                    };

                    BoxView VertLine = new BoxView()
                    {
                        BackgroundColor = Color.FromHex("#DCDCDC"),
                        WidthRequest = 1,
                        VerticalOptions = LayoutOptions.StartAndExpand,
                        Margin = new Thickness(15, 0, 0, 0),
                        ClassId = Controle.OID.ToString()
                    };

                    BoxView HorizontalLine = new BoxView()
                    {
                        BackgroundColor = Color.FromHex("#DCDCDC"),
                        HeightRequest = 1,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        ClassId = Controle.OID.ToString()
                    };

                    // Both buttons share ControleAvaliado_Click, and AlterarAvaliacaoControle
                    // tells them apart by their Tipo.
                    var TapAntes = new TapGestureRecognizer();
                    TapAntes.Tapped += ControleAvaliado_Click;

                    btnAntes.GestureRecognizers.Add(TapAntes);

                    var TapDepois = new TapGestureRecognizer();
                    TapDepois.Tapped += ControleAvaliado_Click;

                    btnDepois.GestureRecognizers.Add(TapDepois);

                    // Child order must stay label, Antes, line, Depois, because other methods read
                    // these children by index.
                    StkControle.Children.Add(LabelControle);
                    StkControle.Children.Add(btnAntes);
                    StkControle.Children.Add(VertLine);
                    StkControle.Children.Add(btnDepois);

                    StkControles.Children.Add(StkControle);
                    // Only rows go into ListStack; category headers and separator lines are added
                    // to StkControles alone.
                    ListStack.Add(StkControle);

                    StkControles.Children.Add(HorizontalLine);
                }
            }

        }
        /// <summary>
        /// Returns the Tag records of rows where the Antes or Depois button was touched. Returns
        /// null when no rows exist or none were touched.
        /// </summary>
        public List<ControleTarefaAssessment> RetornarDadosModificados()
        {
            if (ListStack != null && ListStack.Count() > 0)
            {
                // Children[1] and Children[3] are the Antes and Depois buttons, and Children[0] is
                // the label carrying the record.
                List<CalleRoLabel> Lista = ListStack.Where(y => (y.Children[1] as CalleRoLabelBorder).TipoModificado == TipoModificado.Modificado || (y.Children[3] as CalleRoLabelBorder).TipoModificado == TipoModificado.Modificado).Select(x => x.Children[0] as CalleRoLabel).ToList();

                if (Lista == null || Lista.Count() <= 0)
                {
                    return null;
                }

                return Lista.Select(x => x.Tag as ControleTarefaAssessment).ToList();
            }

            return null;

        }
        public string GetContramedidas()
        {
            return TXTContraMedidas.Text;
        }
        public string GetPlanoAcao()
        {
            return TXTPlanoDeAcao.Text;
        }

        /// <summary>
        /// Enables or disables the two text fields and the checklist, but leaves the opacity
        /// unchanged, unlike LockUnlockControls.
        /// </summary>
        public void AlterarPermissaoDeAvaliar(bool Enable)
        {
            TXTContraMedidas.IsEnabled = Enable;
            TXTPlanoDeAcao.IsEnabled = Enable;
            StkControles.IsEnabled = Enable;
        }
        public void LockUnlockControls(bool Permissao)
        {
            TXTContraMedidas.IsEnabled = Permissao;
            TXTPlanoDeAcao.IsEnabled = Permissao;
            StkControles.IsEnabled = Permissao;
            // A locked checklist is drawn at 0.8 opacity as a visual cue.
            StkControles.Opacity = Permissao ? 1 : .8;
        }
    }
}
