/*
 * Image control that fills its Source from the bindable Objeto each time the binding context
 * changes. When Objeto is a string it is downloaded as bytes; otherwise it is used as a byte
 * array. Conversion runs on a worker thread, and only the Source assignment returns to the main
 * thread.
 */
using System;
using System.Threading.Tasks;
using CalleRo.PCL.Auxiliar;
using Xamarin.Forms;
namespace CalleRo.PCL.Controls
{
    public class CalleRoImagemByte: Image
    {
		public static readonly BindableProperty ObjetoProperty = BindableProperty.Create("Objeto", typeof(object), typeof(object));

		public object Objeto
		{
			get { return (object)GetValue(ObjetoProperty); }
			set { SetValue(ObjetoProperty, value); }
		}


        public CalleRoImagemByte()
        {
            this.BindingContextChanged += BindingContext_Changed;


        }

		private void BindingContext_Changed(object sender, EventArgs e)
		{
			// A null Objeto leaves the current Source unchanged.
			if (Objeto!=null)
			{
				if (Objeto is string)
				{
					Task.Run(() => {
						var img = baixarimg((string)Objeto as string).Result;
						var imgsrouce = ImagemAuxiliar.ByteArrayToImageSource((img));
						// Source is a bindable property, so it is set on the main thread rather
						// than from the worker.
						Device.BeginInvokeOnMainThread(() =>
						{
							Source = imgsrouce;
						});
					});
				}
				else
				{
					Task.Run(() => {
						// The as cast turns any value that is not a byte array into null before
						// conversion.
						var img = Objeto as byte[];
						var imgsrouce = ImagemAuxiliar.ByteArrayToImageSource((img));
						Device.BeginInvokeOnMainThread(() =>
						{
							Source = imgsrouce;
						});
					});
				}
			}
		}

        


		private async Task<byte[]> baixarimg(string url)
		{
			return await ImagemAuxiliar.BaixarImagem(url);
		}


		private async Task<byte[]> AguardarIMG(string url)
		{
			return await ImagemAuxiliar.BaixarImagem(url);
		}
    }
}
