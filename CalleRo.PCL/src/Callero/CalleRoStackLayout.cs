/*
 * Shows a horizontal row of coloured count labels, one for each risk class that
 * `MatrizRiscoRepository.RetornarMatrizTipoMetodo(3, 3)` returns, for a `Unidade` bound to
 * `Objeto`. When a property changes, it first works out the label width and spacing from the page
 * width and then rebuilds the labels. Each label shows the unit's assessment quantity for its
 * class and keeps that result in `Tag`. Tapping a label raises `ItemClick`. After the first build,
 * size changes recompute the sizing and apply it to the existing labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalleRo.PCL.Banco.Repositorios;
using Xamarin.Forms;
using CalleRo.Domain.Entidades;
using CalleRo.PCL;

namespace CalleRo
{
	public class CalleRoStackLayout : StackLayout
	{
		public delegate void ItemClicado(object obj, EventArgs e);
		public event ItemClicado ItemClick;

		/// <summary>
		/// Label width and spacing are set by `calcularEspacamentoeWidth`, then read when labels
		/// are built or resized.
		/// </summary>
		private int LBWidth { get; set; }
		private int Espacamento { get; set; }
		private int QtdRiscos { get; set; }
		/// <summary>
		/// Stays true until the first label build, so `OnSizeAllocated` does not resize an empty
		/// row.
		/// </summary>
		private bool CarregandoClasseRisco { get; set; }

		public object Objeto
		{
			get { return GetValue(ObjetoProperty); }
			set { SetValue(ObjetoProperty, value); }
		}

		public static readonly BindableProperty ObjetoProperty =
			BindableProperty.Create("Objeto",
									typeof(object),
									typeof(object), null, BindingMode.TwoWay);

		public CalleRoStackLayout()
		{
			CarregandoClasseRisco = true;

			this.PropertyChanged += Handle_PropertyChanged;
		}

		void Handle_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			try
			{
				if (Objeto is Unidade)
				{
					// Any property change fires this handler, so the labels are built while
					// the layout is empty and rebuilt when Objeto changes.
					if (this.Children.Count <= 0 || e.PropertyName == ObjetoProperty.PropertyName) //carregando risco
					{
						// The class count is kept so later resizes can recompute sizing without
						// rebuilding the labels.
						this.QtdRiscos = MatrizRiscoRepository.RetornarMatrizTipoMetodo(3, 3).Count;
						this.calcularEspacamentoeWidth(this.QtdRiscos);
						this.AdicionarLabelsRisco();
						CarregandoClasseRisco = false;
					}
				}
			}
			catch (Exception)
			{
			}
		}

		public void AdicionarLabelsRisco()
		{
			try
			{
				this.Children.Clear();
				StackLayout stack = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Spacing = this.Espacamento
				};

				List<MatrizRisco> ClasseRisco = MatrizRiscoRepository.RetornarMatrizTipoMetodo(3, 3);

				Unidade unidade = Objeto as Unidade;

				foreach (var Matriz in ClasseRisco) 
				{
					ResultadoAssessmentUnidade resultado;

					// If the unit has no results at all, each class gets a zero-quantity result.
					// Otherwise a class with no matching result gets null, and its label shows
					// "0".
					if (unidade.ResultadoAssessmentUnidade == null || unidade.ResultadoAssessmentUnidade.Count <= 0)
					{
						resultado = new ResultadoAssessmentUnidade();
						resultado.Unidade = unidade.OID;
						resultado.Tipo = unidade.Tipo;
						resultado.Classe = Matriz.OID;
					}
					else
					{
						resultado = unidade.ResultadoAssessmentUnidade.Where(x => x.Classe == Matriz.OID).FirstOrDefault();
					}

					// `Tag` holds the matched result or a newly built one for this unit and class,
					// so a tap handler can read it from the tapped label.
					CalleRoLabel lb = new CalleRoLabel { 
						Margin = new Thickness(0),
						Text = resultado != null ? resultado.Qtde.ToString() : "0",
						HorizontalTextAlignment = TextAlignment.Center,
						VerticalTextAlignment = TextAlignment.Center,
						VerticalOptions = LayoutOptions.Start,
						FontSize = 12,
						HeightRequest = 40,
						WidthRequest = this.LBWidth,
						BackgroundColor = Xamarin.Forms.Color.FromHex((!string.IsNullOrEmpty(Matriz.CorFundo)) ? Matriz.CorFundo : "#FFFFFF"),
						TextColor = Xamarin.Forms.Color.FromHex((!string.IsNullOrEmpty(Matriz.CorTexto)) ? Matriz.CorTexto : "#FFFFFF"),

						Tag = resultado ?? new ResultadoAssessmentUnidade { Unidade = unidade.OID, Tipo = unidade.Tipo, Classe = Matriz.OID }
					};

					// Each label gets its own recognizer, which passes the tap's sender and
					// arguments straight on to `ItemClick`.
					TapGestureRecognizer tap = new TapGestureRecognizer();
					tap.Tapped += (sender, e) =>
					{
						if (ItemClick != null)
							ItemClick(sender, e);
					};

					lb.GestureRecognizers.Add(tap);

					stack.Children.Add(lb);
				}

				this.Children.Add(stack);
			}
			catch (Exception)
			{
			}
		}

		private void calcularEspacamentoeWidth(int qtdRiscos)
		{
			this.Espacamento = 20;
			this.LBWidth = 60;

			// Subtracts 8 units of margin on each side.
			int WidthPage = Convert.ToInt32(App.Current.MainPage.Width) - 16; //Left e Right = 8 cada

			// Example with 3 classes: 3*60 + 20*2 = 220.
			int TamanhoMin = (qtdRiscos * this.LBWidth) + (this.Espacamento * (qtdRiscos - 1));

			// Example: a 320-wide page gives `WidthPage` 304. With 3 classes, 220 < 304, so the
			// defaults stay. With 5 classes, spacing is 304*0.1/4 = 7.6, which rounds to 8, and
			// the labels share 274, giving width 274/5 = 54.
			if (qtdRiscos >= 4 || TamanhoMin >= WidthPage)
			{
				this.Espacamento = Convert.ToInt32(WidthPage * (qtdRiscos <= 4 ? 0.25 : 0.1) / (qtdRiscos - 1));

				int espTaken = Convert.ToInt32(WidthPage * (qtdRiscos <= 4 ? 0.75 : 0.9));
				this.LBWidth = espTaken / qtdRiscos;
			}
		}

		void ResizeClassesRisco()
		{
			// Expects the first child to be the horizontal stack built by `AdicionarLabelsRisco`.
			foreach (var x in (this.Children.First() as StackLayout).Children)
			{
				x.WidthRequest = this.LBWidth;
			}

			(this.Children.First() as StackLayout).Spacing = this.Espacamento;
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			// The height passed to the base is fixed at 40, which matches the labels'
			// `HeightRequest`.
			base.OnSizeAllocated(width, 40);

			if (width != this.Width || height != this.Width)
			{
				// Resizes only after the labels have been built at least once.
				if (!CarregandoClasseRisco && Children.Count > 0)
				{
					this.calcularEspacamentoeWidth(this.QtdRiscos);
					this.ResizeClassesRisco();
				}
			}
		}
	}
}
