/*
 * Grid whose CBimagem child shows either a byte array or an image downloaded from a URL, loaded
 * when the control is attached to a parent. The byte array wins when both are set, and it sets
 * ImagemSetada, which blocks URL downloads on later parent changes. Failures from conversion or
 * download are logged, not rethrown.
 */
using System;
using System.Threading.Tasks;
using CalleRo.PCL.Auxiliar;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
// Bibliotecas auxiliares

namespace CalleRo.PCL.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CalleroImageGrid : Grid
	{
		#region Bindable Properties
		public static readonly BindableProperty ImagemProperty = BindableProperty.Create("Imagem", typeof(string), typeof(string));
		public static readonly BindableProperty ImagemArrayProperty = BindableProperty.Create("ImagemArray", typeof(byte[]), typeof(byte[]));
		#endregion

		#region Atributos
		/// <summary>
		/// Only the byte-array path sets this, so a URL-only control downloads again on every
		/// parent change.
		/// </summary>
		public bool ImagemSetada { get; set; }
		#endregion

		#region Construtor
		public CalleroImageGrid(){
			InitializeComponent();
		}
		#endregion

		#region Propriedades
        public string Imagem
        {
            get { return (string)GetValue(ImagemProperty); }
            set { SetValue(ImagemProperty, value); }
        }

        public byte[] ImagemArray
        {
            get { return (byte[])GetValue(ImagemArrayProperty); }
            set { SetValue(ImagemArrayProperty, value); }
        }
		#endregion


		#region Auxiliares

		private async Task<byte[]> AguardarIMG(string url)
		{
			return await ImagemAuxiliar.BaixarImagem(url);
		}

		#endregion

		#region Overrides
		/// <summary>
		/// async void lets the override await the download, but callers cannot observe its
		/// exceptions, so everything is caught here.
		/// </summary>
		protected override async void OnParentSet()
		{
			try
			{
                base.OnParentSet();
				if (ImagemArray != null)
				{
					ImagemSetada = true;
					// The conversion runs on the thread that set the parent, with no download.
					this.CBimagem.Source = ImagemAuxiliar.ByteArrayToImageSource(ImagemArray);
				}
				else if (Imagem != null && !ImagemSetada)
				{
					// Waits for the download without blocking the calling thread; a failed download
					// lands in the catch below.
					var img = await AguardarIMG(Imagem);
					this.CBimagem.Source = ImagemAuxiliar.ByteArrayToImageSource(img);
				}
			}
			catch (Exception ex)
			{
  				// The exception is logged and the image keeps whatever source it had before.
  				LogAuxiliar.InserirErro(ex, "CalleRoLabel: OnParentSet 2");
			}
		}
		#endregion
	}
}
