/*
 * A full-screen picker page that lists domain items, lets the user search some of them, and
 * reports the tapped item to whoever opened it. The constructors store the items and set TpDados
 * from their runtime element type. TpDados then decides the sort order, which of the two lists
 * (ListaItens or lstItens) is shown, whether the search box appears, and how a tap is reported.
 * The search handler refilters from itensLista, or from Obj and ListaOIDS when the third
 * constructor was used. A tap either broadcasts the item through MessagingCenter, or raises
 * ItemSelecionado and pops the page.
 */
using CalleRo.Domain;
using CalleRo.Domain.Entidades;
using CalleRo.Domain.Enums;
using CalleRo.PCL.EvenArgs;
using CalleRo.PCL.Pages.TESTES;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ComboListPage : ContentPage
	{
		/// <summary>
		/// Sorted or pre-filtered source that the search handler goes back to when the search text
		/// is cleared.
		/// </summary>
		private IEnumerable itensLista;
		private TipoDados TpDados;
		private CalleRoPicker itemAlterado;
		/// <summary>
		/// Set only by the object constructor; its runtime type is checked before TpDados in the
		/// search handler, so it takes precedence.
		/// </summary>
		public object Obj { get; set; }

		public event OnItemSelecionado ItemSelecionado;

		public delegate void OnItemSelecionado(object sender, ItemSelecionadoEventArgs e);

		/// <summary>
		/// OIDs left out of the Ambiente list. They are compared as strings and applied again on
		/// every search.
		/// </summary>
		public List<string> ListaOIDS { get; set; }			

		public ComboListPage(IEnumerable itens)
		{
			InitializeComponent();

			// Must run before OrdenarDados, which reads TpDados to choose the sort key; it may
			// also show the search box.
			this.CheckarTipoDados(itens);
			
			NavigationPage.SetHasNavigationBar(this, false);

			this.itensLista = this.OrdenarDados(itens);
			// These four types go to ListaItens, the list the search handler filters; every other
			// type goes to lstItens.
			if (TpDados == TipoDados.Condicao_Perigosa || TpDados == TipoDados.LesaoDano || TpDados == TipoDados.EventoIndesejado || TpDados == TipoDados.Usuario)
			{
				this.ListaItens.ItemsSource = this.itensLista;
				this.ListaItens.IsVisible = true;
			}
			else
			{
				this.lstItens.ItemsSource = this.itensLista;
				this.lstItens.IsVisible = true;
			}
			itemAlterado = new CalleRoPicker();
		}

		public ComboListPage(IEnumerable itens, string Titulo)
		{
			InitializeComponent();

			CheckarTipoDados(itens);

			this.itensLista = this.OrdenarDados(itens);

			if (TpDados == TipoDados.Condicao_Perigosa || TpDados == TipoDados.LesaoDano || TpDados == TipoDados.EventoIndesejado || TpDados == TipoDados.Usuario)
			{
				this.ListaItens.ItemsSource = this.itensLista;
				this.ListaItens.IsVisible = true;
			}
			else
			{
				this.lstItens.ItemsSource = this.itensLista;
				this.lstItens.IsVisible = true;
			}

			// Runs after the constructor returns, so itemAlterado stays null until the main thread
			// processes this.
			Device.BeginInvokeOnMainThread(() =>
			{
				this.STKTitulo.IsVisible = true;
				this.LBLTitulo.Text = Titulo;
				itemAlterado = new CalleRoPicker();
			});
		}

		public ComboListPage(object objeto, List<string> OidsProibidos)
		{
			InitializeComponent();

			ListaItens.IsVisible = true;

			if (objeto is List<Ambiente>)
			{
				var ambientes = objeto as List<Ambiente>;
				Obj = objeto;

				// Example: with OidsProibidos ["3","7"], an Ambiente whose OID is 7 is not listed.
				var ambs = ambientes.Where(x => !OidsProibidos.Contains(x.OID.ToString())).ToList();

				this.itensLista = ambs;
				ListaOIDS = OidsProibidos; 

			}

			else if (objeto is List<TarefaCaracterizacao>)
			{
				var tarfs = objeto as List<TarefaCaracterizacao>;
				Obj = objeto;

				this.itensLista = tarfs;
			}

			// If objeto is neither list type, itensLista stays null and the list shows nothing.
			TXTBuscarDados.IsVisible = true;
			this.ListaItens.ItemsSource = this.itensLista;
			itemAlterado = new CalleRoPicker();


		}

		private void CheckarTipoDados(IEnumerable itens)
		{
			// The first matching branch wins; a List<Severidade> matches IEnumerable<Severidade>
			// through interface covariance.
			if (itens is IEnumerable<MatrizRisco>)
			{
				TpDados = TipoDados.MatrizRisco;
			}
			else if (itens is IEnumerable<Probabilidade>)
			{
				TpDados = TipoDados.Probabilidade;
			}
			else if (itens is IEnumerable<Severidade>)
			{
				TpDados = TipoDados.Severidade;
			}
			else if (itens is IEnumerable<CondicoesPerigosa>)
			{
				TpDados = TipoDados.Condicao_Perigosa;

				TXTBuscarDados.IsVisible = true;
			}
			else if (itens is IEnumerable<EventosIndesejado>)
			{
				TpDados = TipoDados.EventoIndesejado;

				TXTBuscarDados.IsVisible = true;
			}
			else if (itens is IEnumerable<LesoesDano>)
			{
				TpDados = TipoDados.LesaoDano;

				TXTBuscarDados.IsVisible = true;
			}
			else if (itens is IEnumerable<TemposExposicao>)
			{
				TpDados = TipoDados.TempoExposicao;
			}
			else if (itens is IEnumerable<Domain.Usuario>)
			{
				TpDados = TipoDados.Usuario;
				TXTBuscarDados.IsVisible = true;
			}
		}

		/// <summary>
		/// Sorts by Peso ascending for the three rating types and by Descricao for
		/// Condicao_Perigosa. OrderBy is deferred, so the order is computed each time the result is
		/// enumerated. Other types keep their given order.
		/// </summary>
		private IEnumerable OrdenarDados(IEnumerable itens)
		{
			if (this.TpDados == TipoDados.MatrizRisco)
			{
				return ((IEnumerable<MatrizRisco>)itens).OrderBy(x => x.Peso);
			}
			else if (this.TpDados == TipoDados.Probabilidade)
			{
				return ((IEnumerable<Probabilidade>)itens).OrderBy(x => x.Peso);
			}
			else if (this.TpDados == TipoDados.Severidade)
			{
				return ((IEnumerable<Severidade>)itens).OrderBy(x => x.Peso);
			}
			else if (this.TpDados == TipoDados.Condicao_Perigosa)
			{
				return ((IEnumerable<CondicoesPerigosa>)itens).OrderBy(x => x.Descricao);
			}

			return itens;
		}

		private void TXTBuscarDados_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (Obj is List<Ambiente>)
			{
				List<Ambiente> Reservas;

				if (!String.IsNullOrEmpty(e.NewTextValue))
				{
					// Matching ignores case because both sides are upper-cased, so "sala" matches
					// "Sala A".
					Reservas = ((List<Ambiente>)Obj).Where(x => !ListaOIDS.Contains(x.OID.ToString()) && x.Descricao.ToUpper().Contains(e.NewTextValue.ToString().ToUpper())).ToList();
				}
				else
				{
					Reservas = ((List<Ambiente>)Obj).Where(x => !ListaOIDS.Contains(x.OID.ToString())).ToList();
				}

				// Clearing ItemsSource before assigning the new list makes the ListView rebuild
				// its rows.
				ListaItens.ItemsSource = null;
				ListaItens.ItemsSource = Reservas;
			}

			else if (Obj is List<TarefaCaracterizacao>)
			{
				List<TarefaCaracterizacao> Reservas;

				if (!String.IsNullOrEmpty(e.NewTextValue))
				{
					Reservas = ((List<TarefaCaracterizacao>)Obj).Where(x => x.Descricao.ToUpper().Contains(e.NewTextValue.ToString().ToUpper())).ToList();
				}
				else
				{
					Reservas = ((List<TarefaCaracterizacao>)Obj).ToList();
				}

				ListaItens.ItemsSource = null;
				ListaItens.ItemsSource = Reservas;
			}

			else if (TpDados == TipoDados.Condicao_Perigosa)
			{
				if (String.IsNullOrEmpty(e.NewTextValue))
				{
					this.ListaItens.ItemsSource = null;
					this.ListaItens.ItemsSource = this.itensLista;

					return;
				}

				// Filters the already-sorted itensLista, so results keep alphabetical Descricao
				// order.
				var resultado = itensLista.Cast<CondicoesPerigosa>().ToList().Where(x => x.Descricao.ToUpper().Contains(e.NewTextValue.ToUpper())).ToList();

				this.ListaItens.ItemsSource = null;
				this.ListaItens.ItemsSource = resultado;
			}

			else if (TpDados == TipoDados.Usuario)
			{
				if (String.IsNullOrEmpty(e.NewTextValue))
				{
					this.ListaItens.ItemsSource = null;
					this.ListaItens.ItemsSource = this.itensLista;

					return;
				}

				var resultado = itensLista.Cast<Domain.Usuario>().ToList().Where(x => x.Descricao.ToUpper().Contains(e.NewTextValue.ToUpper())).ToList();

				this.ListaItens.ItemsSource = null;
				this.ListaItens.ItemsSource = resultado;
			}

			else if (TpDados == TipoDados.EventoIndesejado || TpDados == TipoDados.LesaoDano)
			{
				if (String.IsNullOrEmpty(e.NewTextValue))
				{
					this.ListaItens.ItemsSource = null;
					this.ListaItens.ItemsSource = this.itensLista;

					return;
				}

				// One branch serves both types; TpDados picks the element type for the cast.
				IEnumerable resultado = TpDados == TipoDados.EventoIndesejado
					? (IEnumerable)itensLista.Cast<EventosIndesejado>().Where(x => x.Descricao.ToUpper().Contains(e.NewTextValue.ToUpper())).ToList()
					: itensLista.Cast<LesoesDano>().Where(x => x.Descricao.ToUpper().Contains(e.NewTextValue.ToUpper())).ToList();

				this.ListaItens.ItemsSource = null;
				this.ListaItens.ItemsSource = resultado;
			}
		}

		/// <summary>
		/// Shows the loading overlay and waits briefly before popping the page.
		/// </summary>
		private async void Voltar_Clicked(object sender, EventArgs e)
		{
			loadingGrid.IsVisible = true;
			await Task.Delay(200);
			await Navigation.PopAsync();
		}

		private void lstItens_ItemTapped(object sender, ItemTappedEventArgs e)
		{

			this.loadingGrid.IsVisible = true;

			// The branch work runs on a background thread; each event send or navigation call is
			// marshalled back to the main thread.
			Task.Run(() =>
			{
				if (TpDados == TipoDados.Probabilidade)
				{
					var prob = e.Item as Probabilidade;

					Device.BeginInvokeOnMainThread(() =>
					{
						// The MessagingCenter branches do not pop the page; the loading overlay
						// stays up until the page disappears.
						MessagingCenter.Send<Mensageira, Probabilidade>(new Mensageira(), "ProbabilidadeSelecionada", prob);
					});
				}
				else if (TpDados == TipoDados.Severidade)
				{
					var sev = e.Item as Severidade;

					Device.BeginInvokeOnMainThread(() =>
					{
						MessagingCenter.Send<Mensageira, Severidade>(new Mensageira(), "SeveridadeSelecionada", sev);
					});
				}
				else if (TpDados == TipoDados.TempoExposicao && !App.UsuarioLogado.Config.Variaveis.Exposicao && App.UsuarioLogado.Config.Variaveis.ExposicaoTela)
				{
					var Expo = e.Item as TemposExposicao;

					Device.BeginInvokeOnMainThread(() =>
					{
						MessagingCenter.Send<Mensageira, TemposExposicao>(new Mensageira(), "ExposicaoSelecionadaComboPage", Expo);
					});
				}
				else
				{
					itemAlterado.SelectedItem = e.Item;

					Device.BeginInvokeOnMainThread(() =>
					{
						// Subscribers get the tapped item first, then the page is popped with
						// animation.
						ItemSelecionado?.Invoke(this, new ItemSelecionadoEventArgs { ItemSelecionado = e.Item });
						Navigation.PopAsync(true);
					});
				}


			});

		}

		/// <summary>
		/// Returning true stops the platform's own back handling, so leaving always goes through
		/// Voltar_Clicked and its overlay.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			Voltar_Clicked(this, new System.EventArgs());

			return true;
		}

		protected override void OnDisappearing()
		{
			// Hides the overlay so it is not still showing if this page instance appears again.
			this.loadingGrid.IsVisible = false;
			base.OnDisappearing();
		}
	}
}
