/*
 * Builds the entire page in code rather than XAML: a root grid stacks a vertical column (toolbar,
 * read-only editor, task list area) under a hidden loading grid and a hidden dark overlay. The
 * page is its own binding context, so the bindings to ModoReordenacao and Tarefas read this page's
 * properties. Both the reorder button and the cancel/confirm pair are bound to ModoReordenacao, so
 * one flag switches between them. Fields assigned here stay null until InitializeComponent runs.
 */
using CalleRo.PCL.Controls;
using CalleRo.PCL.ValueConveters;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CalleRo.PCL.Pages
{
	public partial class ProcessoWCM : ContentPage
	{
		/// <summary>
		/// Set to this page at the start of InitializeComponent.
		/// </summary>
		private ProcessoWCM ProcessosWCM_;
		private StackLayout StkControles;
		private CalleroToolbarButton btnReordenar;
		private CalleRoEditorRender TXTHierarquia;
		private ActivityIndicator actLv;
		private SfListView LVTarefa;
		private Frame BtnNovo;
		private CalleRoLoadingGrid loadingGrid;
		private StackLayout stackPopUpFrame;

		private void InitializeComponent ()
		{
			var conversorBool = new BoolConverter ();
			Resources = new ResourceDictionary ();
			// The same converter instance is also passed directly to the reorder button's binding.
			Resources.Add ("boolconverter", conversorBool);

			ProcessosWCM_ = this;
			NavigationPage.SetHasNavigationBar (this, false);
			// Replacing BindingContext later would point the ModoReordenacao and Tarefas bindings
			// at another object.
			BindingContext = this;

			var gridPrincipal = new Grid {
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			StkControles = new StackLayout {
				Orientation = StackOrientation.Vertical,
				Spacing = 0
			};

			var toolbar = new CalleRoToolbar ();
			toolbar.VoltarClicked += CalleRoToolbar_VoltarClicked;

			btnReordenar = new CalleroToolbarButton ();
			btnReordenar.Clicked += BtnReordenar_Clicked;
			btnReordenar.ImgSource = "updown.png";
			btnReordenar.HorizontalOptions = LayoutOptions.EndAndExpand;
			// Goes through the converter, while stkReordenacao binds ModoReordenacao directly.
			btnReordenar.SetBinding (VisualElement.IsVisibleProperty, new Binding ("ModoReordenacao", converter: conversorBool));
			toolbar.Children.Add (btnReordenar);

			var stkReordenacao = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				Spacing = 10
			};
			stkReordenacao.SetBinding (VisualElement.IsVisibleProperty, new Binding ("ModoReordenacao"));

			var btnCancelarReordenacao = new CalleroToolbarButton ();
			btnCancelarReordenacao.Clicked += BtnCancelarReordenacao_Clicked;
			btnCancelarReordenacao.ImgSource = "cancel.png";
			stkReordenacao.Children.Add (btnCancelarReordenacao);

			var btnConfirmarReordenacao = new CalleroToolbarButton ();
			btnConfirmarReordenacao.Clicked += BtnConfirmarReordenacao_Clicked;
			btnConfirmarReordenacao.ImgSource = "confirm.png";
			stkReordenacao.Children.Add (btnConfirmarReordenacao);

			toolbar.Children.Add (stkReordenacao);
			StkControles.Children.Add (toolbar);

			TXTHierarquia = new CalleRoEditorRender {
				IsEnabled = false,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			TXTHierarquia.FontSize = Device.GetNamedSize (NamedSize.Small, TXTHierarquia);
			StkControles.Children.Add (TXTHierarquia);

			var gridTarefas = new Grid ();

			actLv = new ActivityIndicator {
				HorizontalOptions = LayoutOptions.Center,
				IsRunning = true,
				HeightRequest = 32,
				WidthRequest = 32,
				VerticalOptions = LayoutOptions.Start,
				Margin = new Thickness (0, 40, 0, 0)
			};
			// Added before LVTarefa, so in the shared grid cell the list is drawn over the
			// spinner.
			gridTarefas.Children.Add (actLv);

			LVTarefa = new SfListView ();
			LVTarefa.SetBinding (SfListView.ItemsSourceProperty, new Binding ("Tarefas"));
			LVTarefa.AutoFitMode = AutoFitMode.DynamicHeight;
			LVTarefa.BackgroundColor = Color.FromHex ("#FAFAFA");
			LVTarefa.VerticalOptions = LayoutOptions.FillAndExpand;
			LVTarefa.SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple;
			LVTarefa.ItemTapped += LVTarefa_ItemTapped;
			// With UpdateSource set, a drag-and-drop reorder moves items in the bound Tarefas
			// collection, not only on screen.
			LVTarefa.DragDropController = new DragDropController { UpdateSource = true };

			// LoadTemplate is the cell's LoadDataTemplate method; parentValues hands each cell the
			// template, list, containing layouts and page, in the same order as the drag template
			// below.
			var templateTarefa = new DataTemplate ();
			((IDataTemplate)templateTarefa).LoadTemplate = new CelulaTarefa {
				parentValues = new object[] { templateTarefa, LVTarefa, gridTarefas, StkControles, gridPrincipal, this },
				root = this
			}.LoadDataTemplate;
			LVTarefa.ItemTemplate = templateTarefa;

			var templateArrasto = new DataTemplate ();
			((IDataTemplate)templateArrasto).LoadTemplate = new CelulaArrasto {
				parentValues = new object[] { templateArrasto, LVTarefa, gridTarefas, StkControles, gridPrincipal, this },
				root = this
			}.LoadDataTemplate;
			LVTarefa.DragItemTemplate = templateArrasto;

			gridTarefas.Children.Add (LVTarefa);

			// CornerRadius 26 is half of the 52 size, making the frame a circle; it is added after
			// the list, so it floats over it at bottom-right with a 20 margin.
			BtnNovo = new Frame {
				HasShadow = true,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.EndAndExpand,
				Margin = new Thickness (20),
				HeightRequest = 52,
				WidthRequest = 52,
				CornerRadius = 26,
				Padding = new Thickness (0)
			};

			var btnNovaTarefa = new SfButton {
				HasShadow = false,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			btnNovaTarefa.Clicked += BtnNovaTarefa_Clicado;

			var gridBotaoNovo = new Grid {
				BackgroundColor = Color.FromHex ("#459F48"),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			gridBotaoNovo.Children.Add (new Image {
				Source = "Add.png",
				HeightRequest = 18,
				WidthRequest = 18,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			});
			btnNovaTarefa.Content = gridBotaoNovo;
			BtnNovo.Content = btnNovaTarefa;
			gridTarefas.Children.Add (BtnNovo);

			StkControles.Children.Add (gridTarefas);
			gridPrincipal.Children.Add (StkControles);

			// Added after StkControles in the same cell, so once made visible it covers the whole
			// page.
			loadingGrid = new CalleRoLoadingGrid {
				IsVisible = false
			};
			gridPrincipal.Children.Add (loadingGrid);

			stackPopUpFrame = new StackLayout {
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness (20, 20),
				IsVisible = false,
				BackgroundColor = Color.FromHex ("#E5000000")
			};
			gridPrincipal.Children.Add (stackPopUpFrame);

			Content = gridPrincipal;
		}
	}
}
