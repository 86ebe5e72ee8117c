/*
 * Handles the bowtie evaluation page's events: retaking an evidence photo and opening it in an
 * image editor, closing the full-screen image, applying the treatment picker choice, and picking a
 * responsible user from a separate list page. The treatment value sets whether the justification
 * shows and whether fields stay editable. The responsible flow subscribes to the list page's
 * selection before showing it, and the selection writes back to the picker and BWPost.
 */
using System;
using System.Threading.Tasks;
using CalleRo.Domain;
using CalleRo.Domain.Entidades.BowtieEntidades;
using CalleRo.Domain.Entidades.Not_Mapped;
using CalleRo.PCL.Auxiliar;
using CalleRo.PCL.Controls;
using CalleRo.PCL.Langs;
using CalleRo.PCL.Pages.TESTES;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;
using Xamarin.Forms.Internals;

namespace CalleRo.PCL.Pages.BowTiePages
{
	public partial class BowtieAvaliacaoPage : ContentPage
	{
		private async void RecapturarEvidencia_Click(object sender, System.EventArgs e)
		{
			try
			{
				byte[] foto = await ImagemAuxiliar.CapturarImagem(this);

				// When capture returns null, no editor page opens and the selected evidence is
				// left unchanged.
				if (foto != null)
				{
					var editorImagemPage = new EditorImagemPage(foto);
					await Navigation.PushAsync(editorImagemPage);
					// Marks the selected evidence as the one being edited, once the editor page
					// has been pushed.
					EvidenciaSendoEditada = EvidenciaSelecionada;
				}
			}
			catch (Exception ex)
			{
				await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Aconteceu um erro: " + ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
			}
		}

		private void imgClose_Click(object sender, System.EventArgs e)
		{
			FecharImagemFull();
		}

		private void PKTratamento_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (PKTratamento.SelectedItem != null)
			{
				var selectedItem = PKTratamento.SelectedItem as ItemSourceEntity;

				if (selectedItem != null)
				{
					BowtieAtual.tratamento = selectedItem.Valor.ToString();
					// Both copies get the same value: Valor 2 becomes tratamento "2" and
					// Tratamento 2.
					BWPost.Tratamento = Convert.ToInt32(selectedItem.Valor);
				}
			}

			// Runs even with no selection, so the flags follow the current tratamento. For
			// example, "2" shows the justification, "1" locks the fields, and "3" keeps the fields
			// editable with the justification hidden.
			MostrarJustificativa = BowtieAtual.tratamento == "2";
			EditarCampos = BowtieAtual.tratamento != "1";

		}

		private void PKResponsavel_Selected(object sender, System.EventArgs e)
		{
			try
			{

				Task.Run(() =>
				{
					var itemSource = PKResponsavel.ItemsSource;
					ComboListPage PageResponsavel = new ComboListPage(itemSource, "Responsável");
					// Subscribing and pushing happen on the main thread because navigation is UI
					// work.
					Device.BeginInvokeOnMainThread(() =>
					{
						PageResponsavel.ItemSelecionado += PageResponsavel_ItemSelecionado;
						Navigation.PushAsync(PageResponsavel);
					});
				});

			}
			catch (Exception)
			{
			}
		}

		private void PageResponsavel_ItemSelecionado(object sender, EvenArgs.ItemSelecionadoEventArgs e)
		{
			try
			{

				// IndexOf gives -1 when the item is not in ItemsSource, which leaves the picker
				// with no selection.
				PKResponsavel.SelectedIndex = PKResponsavel.ItemsSource.IndexOf(e.ItemSelecionado);

				var selectedItem = e.ItemSelecionado as Usuario;
				// Only a Usuario selection changes the responsible; any other item only moves the
				// picker.
				if (selectedItem != null)
				{
					BWPost.responsavel = selectedItem.Oid.ToString();
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
