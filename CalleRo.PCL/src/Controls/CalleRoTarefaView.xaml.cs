/*
 * Shows one record of type 1, looked up by either ClassId or Objeto each time the binding context
 * changes, with its description and a risk factor that turns red above 1.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalleRo.PCL.Banco;
using CalleRo.PCL.Banco.Repositorios;

namespace CalleRo.PCL.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CalleRoTarefaView : ContentView
	{
		public CalleRoTarefaView()
		{
			InitializeComponent();
		}

		void BindingContext_Changed(object sender, EventArgs e)
		{
			try
			{
				this.IsVisible = true;

				// ClassId takes precedence, and "0" counts as unset; for example, ClassId "12"
				// loads ID 12 and ignores Objeto.
				if (!string.IsNullOrEmpty(this.ClassId) && this.ClassId != "0")
					Tarefa = UnidadeRepository.RetornarUnidadePorIDeTipo(Convert.ToInt32(this.ClassId), 1);
				else if (!string.IsNullOrEmpty(Objeto))
					Tarefa = UnidadeRepository.RetornarUnidadePorMobileETipo(Objeto, 1);
				else
					Tarefa = null;
				
				// If nothing is found, the labels keep their earlier text.
				if (Tarefa == null)
					return;

				PopularView();
			}
			catch (Exception) { }
		}

		void PopularView()
		{
			lblDescricao.Text = Tarefa.Descricao;

			// The test uses the unrounded value, so 1.04 shows "1.0" in red.
			lblRisco.TextColor = Tarefa.FatorRiscoPresente > 1 ? Color.Red : Color.Black;
			lblRisco.Text = Tarefa.FatorRiscoPresente.ToString("N1");
		}
		
		/// <summary>
		/// The default is null, and the property binds two-way.
		/// </summary>
		public static readonly BindableProperty ObjetoProperty = 
            BindableProperty.Create("Objeto", typeof(string), typeof(string), default(string), BindingMode.TwoWay);

		public string Objeto
		{
			get { return (string)GetValue(ObjetoProperty); }
			set { SetValue(ObjetoProperty, value); }
		}

		public Unidade Tarefa { get; set; }
	}
}
