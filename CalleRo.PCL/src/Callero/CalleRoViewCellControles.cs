/*
 * For an `AvaliacaoConsultaSumario` bound to `Objeto`, sets the cell height once, using the number
 * of control measures stored for the assessment id held in `ClassId`.
 */
using System;
using System.Linq;
using CalleRo.PCL.Banco.Repositorios;
using Xamarin.Forms;
using CalleRo.Domain.Entidades.NotMapped;

namespace CalleRo
{
	public class CalleRoViewCellControles : ViewCell
	{
		public static readonly BindableProperty ObjetoProperty =
			BindableProperty.Create("Objeto",
									typeof(object),
									typeof(object), null, BindingMode.TwoWay);

		/// <summary>
		/// Cleared after the height is set, so later property changes skip the repository query.
		/// </summary>
		public bool Liberar { get; set; }

		public object Objeto
		{
			get { return GetValue(ObjetoProperty); }
			set { SetValue(ObjetoProperty, value); }
		}

		public CalleRoViewCellControles()
		{
			this.PropertyChanged += Handle_PropertyChanged;
			this.Liberar = true;
		}

		void Handle_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (!string.IsNullOrEmpty(this.ClassId) && this.Liberar && Objeto is AvaliacaoConsultaSumario)
			{
				var ML = MedidaControleRepository.GetbyAvaliacaoIdEMobile(Convert.ToInt32(this.ClassId), "");
					if (ML != null)
				{
						// Example with 3 measures: 160 + 45 = 205 on iOS, and 160 + 60 = 220
						// elsewhere.
						this.Height = 160 + CalcularHeight(ML.Count());
						Liberar = false;
				}
			}
		}

		public int CalcularHeight(int QuantidadeControles) {
			if (Device.RuntimePlatform == Device.iOS) {
				return QuantidadeControles*15;
			}
			return QuantidadeControles * 20;
		}
	}
}
