using CalleRo.Domain.Entidades.NotMapped;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogErrosSyncPage : ContentPage
    {
        /// <summary>
        /// Exibe os logs de erros gerados na sincronização diária
        /// </summary>
        public LogErrosSyncPage()
        {
            InitializeComponent();
            // Title count is taken once here; errors added to App.ErrorMessage later do not update
            // it.
            lstLogDerros.ItemsSource = App.ErrorMessage;
            lblTitulo.Text = $"Erros ({App.ErrorMessage.Count()})";
        }//Aqui é o Construtor da classe.

		/// <summary>
		/// Wraps each message as a SyncErrorResult labelled "Erro" so rows bind to DescricaoErro
		/// like the app's own errors. A null list throws here; an empty one shows "Erros (0)".
		/// </summary>
		public LogErrosSyncPage(List<string> Erros)
        {
            InitializeComponent();
            lstLogDerros.ItemsSource = Erros.Select(x => new SyncErrorResult("Erro", x)).ToList();
            lblTitulo.Text = $"Erros ({Erros.Count()})";
        }//Aqui é o Construtor da classe.
	}
}
