/*
 * Builds, once, a single label listing control measures, with one line per measure. On a property
 * change, if `ClassId` is set and there are no children yet, it loads the measures for that
 * assessment id and filters them by category. The constructor loads the control and quality lists,
 * which turn each measure's ids into descriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalleRo.Domain.Entidades;
using CalleRo.PCL.Banco.Repositorios;
using Xamarin.Forms;

namespace CalleRo
{
    /// <summary>
    /// Label listing the SELSAVIO control measures for the assessment whose id is in ClassId, one
    /// line each as "control [quality]".
    /// </summary>
    public class CalleroStackLayoutControles : StackLayout
	{
		public event TerminoConstrucao FimConstrucao;
		public delegate void TerminoConstrucao(int Altura);

		/// <summary>
		/// Both lists are loaded in the constructor and are only used to look up descriptions by
		/// `OID`.
		/// </summary>
		public List<Controle> Controles { get; set; }
		public List<QualidadesControle> QualidadesControle { get; set; }

		public CalleroStackLayoutControles()
		{
			this.Orientation = StackOrientation.Vertical;
			this.VerticalOptions = LayoutOptions.EndAndExpand;

			this.Controles = ControleRepository.GetControlesSELSAVIO();
			this.QualidadesControle = QualidadeControleRepository.Get();

			this.PropertyChanged += Handle_PropertyChanged;
		}

		void Handle_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			try
			{
                // The empty-children check makes the build happen once. A `ClassId` that is not an
                // integer makes `Convert` throw, and the catch swallows it.
                if (!string.IsNullOrEmpty(this.ClassId) && this.Children.Count <= 0)
                {
                    List<MedidaControle> SELSAVIO = MedidaControleRepository.GetbyAvaliacaoIdEMobile(Convert.ToInt32(this.ClassId), "");
                    // Gathers the `OID`s of the categories returned for these flags, for the
                    // filter below.
                    List<int> CategoriasSELSAVIO = CategoriasControleRepository.RetornarCategoriaControleTipo(true, false, false).Select(x => x.OID).ToList();
                    //Get medidas de controle do id enviado e que sejam SELSAVIO
                    if (SELSAVIO != null && SELSAVIO.Count() > 0 && CategoriasSELSAVIO != null && CategoriasSELSAVIO.Count() > 0)
                    {
                        // Keeps only measures whose category is one of the SELSAVIO categories; if
                        // none match, an empty label is still added.
                        SELSAVIO = SELSAVIO.Where(x => CategoriasSELSAVIO.Contains(x.Categoria)).ToList();
                        this.AdicionarLabelsRisco(SELSAVIO);
                    }
                }
            }
            catch (Exception)
			{
			}
		}

		public void AdicionarLabelsRisco(List<MedidaControle> Objeto)
		{
			try
			{
				string texto = "";

				foreach (var item in Objeto) 
				{
					// A measure whose control or quality id is not found shows "?" in that
					// position, such as "Guard [?]".
					Controle controle = (Controles != null && Controles.Count > 0) ? Controles.Where(x => x.OID == item.Controle).FirstOrDefault() : null;
					QualidadesControle qual = (QualidadesControle != null && QualidadesControle.Count > 0) ? QualidadesControle.Where(x => x.OID == item.Qualidade).FirstOrDefault() : null;

					texto += controle != null ? controle.Descricao : "?";
					texto += " [";
					texto += qual != null ? qual.Descricao : "?";
					texto += "]" + "\r\n";
				}


				// Every line, including the last, ends with a newline, converted here to the
				// platform's form.
				texto = texto.Replace("\r\n", Environment.NewLine);

				CalleRoLabel lb = new CalleRoLabel
				{
					Margin = new Thickness(0),
					Text = texto,
					HorizontalTextAlignment = TextAlignment.Start,
					FontSize = 12,
				};

				// The label is appended to the existing children rather than replacing them.
				this.Children.Add(lb);
			}
			catch (Exception)
			{
			}

		}
	}
}
