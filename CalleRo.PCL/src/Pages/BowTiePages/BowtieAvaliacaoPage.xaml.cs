/*
 * Lets the user fill in the assessment of one Bowtie task and send it. The constructor copies the
 * task's fields into a separate BowtiePost that the page edits, so the Bowtie passed in is not
 * changed here. The user picks a conformity value: 0, 1 or 2, with 3 meaning no choice. Up to
 * three evidence photos can be added. Each photo is captured, sent to EditorImagemPage, and comes
 * back through a MessagingCenter message. On back navigation, SalvarBowtie either posts BWPost on
 * a background task and raises EventSalvar with the result, or asks whether to leave without
 * saving.
 */
using CalleRo.Domain;
using CalleRo.Domain.Entidades.BowtieEntidades;
using CalleRo.Domain.Entidades.Not_Mapped;
using CalleRo.PCL.Controls;
using CalleRo.PCL.Dados;
using CalleRo.PCL.Dependency;
using CalleRo.PCL.Langs;
using CalleRo.PCL.Pages.TESTES;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Application = Xamarin.Forms.Application;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Pages.BowTiePages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BowtieAvaliacaoPage : ContentPage
	{
		/// <summary>
		/// Starts as an empty list in the constructor and is replaced when GetUsuarios finishes.
		/// </summary>
		public List<Usuario> Usuarios { get; set; }

		private Bowtie BowtieAtual_;
		/// <summary>
		/// Raises a change notification so XAML bindings on the page refresh when the task is
		/// assigned.
		/// </summary>
		public Bowtie BowtieAtual
		{
			get { return BowtieAtual_; }
			set
			{
				BowtieAtual_ = value;
				OnPropertyChanged("BowtieAtual");
			}
		}

		/// <summary>
		/// The payload that is posted. It is built in ConfigInical, and the tap, image and delete
		/// handlers all assume it is non-null.
		/// </summary>
		public BowtiePost BWPost { get; set; }
		private bool _MostrarAcao;
		/// <summary>
		/// True when conformity is 2. It is set at start-up and by the three conformity tap
		/// handlers.
		/// </summary>
		public bool MostrarAcao
		{
			get { return _MostrarAcao; }    
			set { _MostrarAcao = value; OnPropertyChanged("MostrarAcao"); }
		}

		private bool _EditarCampos;
		/// <summary>
		/// False when tratamento is "1". The evidence tap handlers then refuse to capture new
		/// photos into empty slots.
		/// </summary>
		public bool EditarCampos
		{
			get { return _EditarCampos; }
			set { _EditarCampos = value; OnPropertyChanged("EditarCampos"); }
		}

		
		private bool _MostrarJustificativa;
		/// <summary>
		/// True when tratamento is "2".
		/// </summary>
		public bool MostrarJustificativa
		{
			get { return _MostrarJustificativa; }
			set { _MostrarJustificativa = value; OnPropertyChanged("MostrarJustificativa"); }  
		}

		/// <summary>
		/// Slot 1 to 3 currently open in full view. DeletarEvidencia_Click reads it to know which
		/// evidence to remove.
		/// </summary>
		private int EvidenciaSelecionada;
		/// <summary>
		/// Slot whose captured photo was pushed to the editor. ImagemEditada reads it when the
		/// editor's message arrives.
		/// </summary>
		private int EvidenciaSendoEditada;

		/// <summary>
		/// Raised after a successful post. The service result is cast with "as", so a non-Bowtie
		/// result arrives as null.
		/// </summary>
		public event BowtieTarefaPage.DelegateSalvar EventSalvar;
		/// <summary>
		/// BowtieAtual must be assigned before ConfigInical, because that method reads it. The
		/// alert in the catch is not awaited.
		/// </summary>
		public BowtieAvaliacaoPage(Bowtie Bowtie)
		{
			try
			{
				InitializeComponent();
				BowtieAtual = Bowtie;
				MostrarAcao = false;
				Usuarios = new List<Usuario>();
				ConfigInical();
			}
			catch (Exception exc)
			{
				this.DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Aconteceu um erro: " + exc.Message, LangHelperPCL.GetText("BotaoAlerta"));
			}
		}

		/// <summary>
		/// This is async void and is started without awaiting. The fetch runs on the thread pool,
		/// and the picker is bound after the await. Errors must be caught here because nothing
		/// outside can observe them.
		/// </summary>
		public async void GetUsuarios()
		{
			try
			{
				Usuarios = await Task.Run(() => BowtieService.GetUsuarios());
				PKResponsavel.ItemDisplayBinding = new Binding("Descricao");
				PKResponsavel.ItemsSource = Usuarios;
			}
			catch (Exception exc)
			{
				await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Aconteceu um erro: " + exc.Message, LangHelperPCL.GetText("BotaoAlerta"));
			}
		}

		private void ConfigInical()
		{
			try
			{
				if (Device.RuntimePlatform == Device.iOS)
				{
					// On iOS, safe-area insets are turned off for this page when the main page
					// measures exactly 375 by 812.
					int larguraTela = Convert.ToInt32(Application.Current.MainPage.Width);
					int AlturaTela = Convert.ToInt32(Application.Current.MainPage.Height);

					if (larguraTela == 375 && AlturaTela == 812)
					{
						this.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(false);
					}
				}

				// Edits go to this copy, so BowtieAtual keeps its loaded values. Only the post
				// result reaches listeners, through EventSalvar.
				BWPost = new BowtiePost();
				BWPost.conformidade = BowtieAtual.conformidade;
				BWPost.avaliacao = BowtieAtual.avaliacao;
				BWPost.id = BowtieAtual.id;
				BWPost.responsavel = BowtieAtual.responsavel;
				BWPost.Justificativa = BowtieAtual.Justificativa;
				BWPost.dataQuando = BowtieAtual.dataQuando;
				BWPost.localDetalhadoAvaliacao = BowtieAtual.localDetalhadoAvaliacao;
				BWPost.PlanoAcao = BowtieAtual.PlanoAcao;
				// Flags derived from the loaded task. For example, conformidade 2 gives
				// MostrarAcao true, and tratamento "1" gives EditarCampos false.
				MostrarAcao = BowtieAtual.conformidade == 2;
				MostrarJustificativa = BowtieAtual.tratamento == "2";
				EditarCampos = BowtieAtual.tratamento != "1";
				TXTAvaliacao.Text = BWPost.avaliacao;
				LBLTitulo.Text = BowtieAtual.tarefa;
				TXTJustificativa.Text = BWPost.Justificativa;
				TXTAcaoImediata.Text = BWPost.PlanoAcao;
				TXTLocalDetalhadoAvaliacao.Text = BWPost.localDetalhadoAvaliacao;
				DTPickerQuando.Date = BWPost.dataQuando;

				// GetUsuarios returns at its first await, so the remaining setup runs before the
				// responsible-user picker has items. PreencherConformidade relies on BWPost having
				// been filled above.
				GetUsuarios();
				PopularCampos();
				PreencherConformidade();
				CarregarEvidencias();
				ConfigurarMessagingCenter();
			}
			catch (Exception exc)
			{
				this.DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Aconteceu um erro: " + exc.Message, LangHelperPCL.GetText("BotaoAlerta"));
			}
		}

		public void PopularCampos()
		{
			// The list index of each option equals its Valor, which lets the numeric tratamento be
			// used directly as SelectedIndex.
			PKTratamento.ItemsSource = new List<ItemSourceEntity>()
			{
				new ItemSourceEntity() { Descricao = "Em Tratamento", Valor = 0 },
				new ItemSourceEntity() { Descricao = "Resolvido", Valor = 1 },
				new ItemSourceEntity() { Descricao = "Cancelado", Valor = 2 }
			};

			PKTratamento.ItemDisplayBinding = new Binding("Descricao");
			// For example, tratamento "2" selects index 2 (Cancelado), and null or empty selects
			// 0. A non-numeric value throws FormatException, which ConfigInical's catch turns into
			// an alert.
			PKTratamento.SelectedIndex = !String.IsNullOrEmpty(BowtieAtual.tratamento) ? Convert.ToInt32(BowtieAtual.tratamento) : 0;
		}

		private void ConfigurarMessagingCenter()
		{

			// The handler is registered with App.Mensageira as subscriber. Unsubscribing first
			// removes any earlier handler for "ImagemEditada", so only this page's handler stays
			// active.
			MessagingCenter.Unsubscribe<Mensageira, byte[]>(App.Mensageira, "ImagemEditada");
			MessagingCenter.Subscribe<Mensageira, byte[]>(App.Mensageira, "ImagemEditada", (sender, img) =>
			{
				try
				{
					ImagemEditada(img);
					// Pops the top page, which is the editor pushed by an evidence tap.
					Navigation.PopAsync();
				}
				catch (Exception exc)
				{
					DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), exc.Message, LangHelperPCL.GetText("BotaoAlerta"));
				}
			});
		}

		private void CarregarEvidencias()
		{
			// All three slots share one try block. A malformed URL throws UriFormatException and
			// leaves the later slots unloaded.
			try
			{
				if (!String.IsNullOrEmpty(BowtieAtual.Evidencia1))
				{
					imgEvidencia1.ImageSource = ImageSource.FromUri(new Uri(BowtieAtual.Evidencia1));
					imgFull1.Source = ImageSource.FromUri(new Uri(BowtieAtual.Evidencia1));
				}

				if (!String.IsNullOrEmpty(BowtieAtual.Evidencia2))
				{
					imgEvidencia2.ImageSource = ImageSource.FromUri(new Uri(BowtieAtual.Evidencia2));
					imgFull2.Source = ImageSource.FromUri(new Uri(BowtieAtual.Evidencia2));
				}

				if (!String.IsNullOrEmpty(BowtieAtual.Evidencia3))
				{
					imgEvidencia3.ImageSource = ImageSource.FromUri(new Uri(BowtieAtual.Evidencia3));
					imgFull3.Source = ImageSource.FromUri(new Uri(BowtieAtual.Evidencia3));
				}
			}
			catch (Exception erro)
			{
				DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Aconteceu um erro: " + erro.Message, LangHelperPCL.GetText("BotaoAlerta"));
			}
		}

		/// <summary>
		/// Marks only the image that matches the loaded value. With 3 or any other value, all three
		/// keep their XAML sources.
		/// </summary>
		public void PreencherConformidade()
		{
			//conforme
			if (BWPost.conformidade == 0)
			{
				imgConforme.Source = ImageSource.FromFile("bt_checkconforme.png");
			}

			//Com restrições
			if (BWPost.conformidade == 1)
			{
				imgComRestricoes.Source = ImageSource.FromFile("bt_checkcomrestricoes.png");
			}

			//Não conforme
			if (BWPost.conformidade == 2)
			{
				imgNaoConforme.Source = ImageSource.FromFile("bt_checknaoconforme.png");
			}
		}

		private void Conforme_Tapped(object sender, EventArgs e)
		{
			try
			{
				// LimparEscolha must run first because it overwrites conformidade with 3 and greys
				// all three images. The handler then sets its own value.
				LimparEscolha();
				imgConforme.Source = ImageSource.FromFile("bt_checkconforme.png");
				BWPost.conformidade = 0;
				MostrarAcao = false;
			}
			catch (Exception exc)
			{
				this.DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Aconteceu um erro: " + exc.Message, LangHelperPCL.GetText("BotaoAlerta"));
			}
		}

		private void NaoConforme_Tapped(object sender, EventArgs e)
		{
			try
			{
				LimparEscolha();
				imgNaoConforme.Source = ImageSource.FromFile("bt_checknaoconforme.png");
				BWPost.conformidade = 2;
				MostrarAcao = true;
			}
			catch (Exception exc)
			{
				this.DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Aconteceu um erro: " + exc.Message, LangHelperPCL.GetText("BotaoAlerta"));
			}
		}
		private void ComrestricoesTapped_Tapped(object sender, EventArgs e)
		{
			try
			{
				LimparEscolha();
				imgComRestricoes.Source = ImageSource.FromFile("bt_checkcomrestricoes.png");
				BWPost.conformidade = 1;
				MostrarAcao = false;
			}
			catch (Exception exc)
			{
				this.DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Aconteceu um erro: " + exc.Message, LangHelperPCL.GetText("BotaoAlerta"));
			}
		}

		private void LimparEscolha()
		{
			try
			{
				imgConforme.Source = ImageSource.FromFile("bt_uncheckgray.png");
				imgNaoConforme.Source = ImageSource.FromFile("bt_uncheckgray.png");
				imgComRestricoes.Source = ImageSource.FromFile("bt_uncheckgray.png");
				// Value 3 means no conformity chosen, and SalvarBowtie checks for it.
				BWPost.conformidade = 3;
			}
			catch (Exception exc)
			{
				this.DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Aconteceu um erro: " + exc.Message, LangHelperPCL.GetText("BotaoAlerta"));
			}
		}

		private void SalvarBowtie()
		{
			try
			{
				LoadingGrid.IsVisible = true;

				// Nothing entered, meaning empty assessment text and no choice: the page pops
				// after 300 ms without posting. LoadingGrid stays visible until OnDisappearing
				// hides it.
				if ((String.IsNullOrEmpty(TXTAvaliacao.Text) && BWPost.conformidade == 3))
				{
					LoadingGrid.IsVisible = true;
					Task.Run(async () =>
					{
						await Task.Delay(300);
						Device.BeginInvokeOnMainThread(() =>
						{
							Navigation.PopAsync();
						});
					});
					return;
				}

				// Only one of text and choice is filled, for example conformidade 0 with empty
				// text. Voltar then asks whether to leave without saving.
				if ((String.IsNullOrEmpty(TXTAvaliacao.Text) && BWPost.conformidade != 3) ||
						(!String.IsNullOrEmpty(TXTAvaliacao.Text) && BWPost.conformidade == 3))
				{
					Voltar();
					return;
				}

				// Both text and choice are present, so the current field values are copied into
				// BWPost just before posting.
				BWPost.CancelarAcoesControle = CBCancelarTodasAcoesDia.IsChecked;
				BWPost.avaliacao = TXTAvaliacao.Text;
				BWPost.Justificativa = TXTJustificativa.Text;
				BWPost.PlanoAcao = TXTAcaoImediata.Text;
				BWPost.localDetalhadoAvaliacao = TXTLocalDetalhadoAvaliacao.Text;
				BWPost.dataQuando = DTPickerQuando.Date;

				// The loading grid is hidden and the animated sync popup is shown in its place
				// while the post runs.
				LoadingGrid.IsVisible = false;
				MostrarPopUp(true);

				// The post waits 300 ms, then calls BowtieService.Post synchronously off the UI
				// thread. Every UI update is marshalled back with BeginInvokeOnMainThread.
				Task.Run(async () =>
				{
					await Task.Delay(300);
					try
					{
						var BowtieRetorno = BowtieService.Post(BWPost, App.UsuarioLogado.Config.BowtieTarefasPostURL);
						Device.BeginInvokeOnMainThread(() =>
						{
							if (EventSalvar != null) EventSalvar(BowtieRetorno as Bowtie);
							LoadingGrid.IsVisible = false;
							MostrarPopUp(false);
							Navigation.PopAsync();
						});
					}
					catch (Exception Erro)
					{
						// On failure the page stays open with the popup closed, so the user can
						// try again.
						Device.BeginInvokeOnMainThread(() =>
						{
							MostrarPopUp(false);
							DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Aconteceu um erro: " + Erro.Message, LangHelperPCL.GetText("BotaoAlerta"));
							LoadingGrid.IsVisible = false;
						});
					}
				});
			}
			catch (Exception exc)
			{
				LoadingGrid.IsVisible = false;
				DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Aconteceu um erro: " + exc.Message, LangHelperPCL.GetText("BotaoAlerta"));
			}
		}

		public async void Voltar()
		{
			try
			{
				// After a 200 ms wait the user is asked to confirm. The loading grid is hidden
				// whatever the answer, and the page pops only on yes.
				await Task.Delay(200);
				bool resposta = await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), LangHelperPCL.GetText("AlteracaoSemSalvar"),
							LangHelperPCL.GetText("simalerta"), LangHelperPCL.GetText("naoalerta"));

				LoadingGrid.IsVisible = false;
				if (resposta)
					await Navigation.PopAsync();
			}
			catch (Exception exc)
			{
				await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Aconteceu um erro: " + exc.Message, LangHelperPCL.GetText("BotaoAlerta"));
			}
		}

		protected override bool OnBackButtonPressed()
		{
			// Back first closes an open full-screen image. Otherwise SalvarBowtie decides whether
			// to pop. Returning true suppresses the default back navigation in both cases.
			if (absFull.IsVisible)
			{
				FecharImagemFull();
				return true;
			}

			SalvarBowtie();
			return true;
		}

		protected override void OnDisappearing()
		{
			LoadingGrid.IsVisible = false;

			base.OnDisappearing();
		}

		private void CalleRoToolbar_VoltarClicked(object sender, EventArgs e)
		{
			// The toolbar back button goes through the same logic as the hardware back button.
			this.OnBackButtonPressed();
		}

		public void MostrarPopUp(bool mostrar)
		{
			if (mostrar)
			{
				// Rebuilds the container with a single new popup whose text is lblSyncing with
				// every period removed; "abc..." becomes "abc".
				stackPopUpFrame.Children.Clear();
				var textUpload = LangHelperPCL.GetText("lblSyncing").Replace(".", "");
				var popUpUpload = new CalleRoPopUpFrame(textUpload, new string[] { "uploadcloud.png", "downloadcloud.png" }, true) { VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.CenterAndExpand };
				popUpUpload.AnimarPopUp();
				stackPopUpFrame.Children.Add(popUpUpload);
				stackPopUpFrame.IsVisible = true;
				return;
			}
			stackPopUpFrame.IsVisible = false;
			// The cast holds because this method is what adds children. Sincronismo is cleared on
			// each one before removal.
			foreach (var popUp in stackPopUpFrame.Children) ((CalleRoPopUpFrame)popUp).Sincronismo = false;
			stackPopUpFrame.Children.Clear();
		}

		private async void Evidencia1_Tapped(object sender, EventArgs e)
		{
			try
			{
				// An empty slot starts capture when editing is allowed. A filled slot opens the
				// full view instead.
				if (imgEvidencia1.ImageSource == null)
				{
					if (!EditarCampos) return;

					var img = await CalleRo.PCL.Auxiliar.ImagemAuxiliar.CapturarImagem(this);
					if (img == null) return;

					EditorImagemPage editor = new EditorImagemPage(img);
					await Navigation.PushAsync(editor);
					// Set after the editor has been pushed. ImagemEditada uses it to choose the
					// slot.
					EvidenciaSendoEditada = 1;
				}
				else
					AbrirImagemFull(1);
			}
			catch (Exception err)
			{
				await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Aconteceu um erro: " + err.Message, LangHelperPCL.GetText("BotaoAlerta"));
			}
		}
		private async void Evidencia2_Tapped(object sender, EventArgs e)
		{
			try
			{
				if (imgEvidencia2.ImageSource == null)
				{
					if (!EditarCampos) return;

					var img = await CalleRo.PCL.Auxiliar.ImagemAuxiliar.CapturarImagem(this);

					if (img == null) return;

					EditorImagemPage editor = new EditorImagemPage(img);
					await Navigation.PushAsync(editor);
					EvidenciaSendoEditada = 2;

				}
				else
					AbrirImagemFull(2);

			}
			catch (Exception err)
			{
				await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Aconteceu um erro: " + err.Message, LangHelperPCL.GetText("BotaoAlerta"));
			}
		}
		private async void Evidencia3_Tapped(object sender, EventArgs e)
		{
			try
			{
				if (imgEvidencia3.ImageSource == null)
				{
					if (!EditarCampos) return;

					var img = await CalleRo.PCL.Auxiliar.ImagemAuxiliar.CapturarImagem(this);
					if (img == null) return;

					EditorImagemPage editor = new EditorImagemPage(img);
					await Navigation.PushAsync(editor);
					EvidenciaSendoEditada = 3;
				}
				else
					AbrirImagemFull(3);

			}
			catch (Exception err)
			{
				await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Aconteceu um erro: " + err.Message, LangHelperPCL.GetText("BotaoAlerta"));
			}
		}

		private void ImagemEditada(byte[] img)
		{
			// The bytes are saved as "BowtieEv" plus the slot number, and the same name is rebuilt
			// for display. Slot 2, for example, loads GetDiretorioImagens() + "/BowtieEv2".
			var plataforma = DependencyService.Get<IImagem>();
			plataforma.SalvarImagem(img, "BowtieEv" + EvidenciaSendoEditada.ToString());
			var path = plataforma.GetDiretorioImagens() + "/BowtieEv";

			// If EvidenciaSendoEditada is still 0, the file "BowtieEv0" is written but no slot or
			// BWPost field changes.
			if (EvidenciaSendoEditada == 1)
			{

				imgEvidencia1.ImageSource = ImageSource.FromFile(path + "1");
				imgFull1.Source = ImageSource.FromFile(path + "1");
				BWPost.Evidencia1 = img;
				// Clearing the delete flag keeps a replaced image from also being marked for
				// removal in the post.
				BWPost.DeleteEvidencia1 = false;
			}
			else if (EvidenciaSendoEditada == 2)
			{
				imgEvidencia2.ImageSource = ImageSource.FromFile(path + "2");
				imgFull2.Source = ImageSource.FromFile(path + "2");
				BWPost.Evidencia2 = img;
				BWPost.DeleteEvidencia2 = false;
			}
			else if (EvidenciaSendoEditada == 3)
			{
				imgEvidencia3.ImageSource = ImageSource.FromFile(path + "3");
				imgFull3.Source = ImageSource.FromFile(path + "3");
				BWPost.Evidencia3 = img;
				BWPost.DeleteEvidencia3 = false;
			}
		}

		private async void AbrirImagemFull(int IndexEvidencia)
		{
			try
			{
				// Records the slot for deletion, shows its full image and fades the overlay in
				// over 250 ms.
				EvidenciaSelecionada = IndexEvidencia;
				if (IndexEvidencia == 1) imgFull1.IsVisible = true;
				if (IndexEvidencia == 2) imgFull2.IsVisible = true;
				if (IndexEvidencia == 3) imgFull3.IsVisible = true;

				absFull.IsVisible = true;
				await absFull.FadeTo(1, 250);

			}
			catch (Exception e)
			{
				await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Aconteceu um erro: " + e.Message, LangHelperPCL.GetText("BotaoAlerta"));
			}
		}

		private async void FecharImagemFull()
		{
			try
			{
				// Fades the overlay out over 250 ms, then hides it and all three full images. It
				// is async void, so callers continue before the fade ends.
				await absFull.FadeTo(0, 250);
				absFull.IsVisible = false;
				imgFull1.IsVisible = false;
				imgFull2.IsVisible = false;
				imgFull3.IsVisible = false;
			}
			catch (Exception e)
			{
				await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Aconteceu um erro: " + e.Message, LangHelperPCL.GetText("BotaoAlerta"));
			}
		}

		private async void DeletarEvidencia_Click(object sender, EventArgs e)
		{
			try
			{
				bool pergunta = await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), LangHelperPCL.GetText("DeletarEvidencia"), LangHelperPCL.GetText("simalerta"), LangHelperPCL.GetText("naoalerta"));
				if (!pergunta) return;

				// Nulls the thumbnail so the next tap captures a new photo. The post then carries
				// null bytes with the delete flag set for that slot.
				if (EvidenciaSelecionada == 1)
				{
					imgEvidencia1.ImageSource = null;
					BWPost.Evidencia1 = null;
					BWPost.DeleteEvidencia1 = true;
				}
				else if (EvidenciaSelecionada == 2)
				{
					imgEvidencia2.ImageSource = null;
					BWPost.Evidencia2 = null;
					BWPost.DeleteEvidencia2 = true;
				}
				else if (EvidenciaSelecionada == 3)
				{
					imgEvidencia3.ImageSource = null;
					BWPost.Evidencia3 = null;
					BWPost.DeleteEvidencia3 = true;
				}

				FecharImagemFull();
				return;
			}
			catch (Exception erro)
			{
				await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Aconteceu um erro: " + erro.Message, LangHelperPCL.GetText("BotaoAlerta"));
			}
		}
	}
}
