/*
 * Captures photos from the camera or the gallery through the Media plugin and turns them into byte
 * arrays. It also wraps bytes as a Forms ImageSource, resizes large images through a platform
 * service, and downloads images over HTTP. The two Tuple methods return the bytes and a status
 * message directly. CapturarImagem instead shows a choice sheet and awaits a private helper, which
 * writes into the shared static field ImagemCapturada. CapturarImagem clears that field first and
 * reads it only after the helper finishes.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Plugin.Media;
using Plugin.Media.Abstractions;
using CalleRo.PCL.Langs;
using Xamarin.Forms;
using CalleRo.PCL.Dependency;

namespace CalleRo.PCL.Auxiliar
{
	public static class ImagemAuxiliar
	{
		/// <summary>
		/// Result slot shared by TirarFotoCamera, SelecionarFotoGaleria and CapturarImagem. It is
		/// reset at the start of each CapturarImagem call, so a cancelled or failed capture yields
		/// null instead of an earlier image.
		/// </summary>
		static byte[] ImagemCapturada;

		/// <summary>
		/// Returns (bytes, message). The message is "erro" when no camera is available or photos
		/// cannot be taken. When the user cancels, the bytes are null and the message is "ok". This
		/// call allows cropping, unlike TirarFotoCamera.
		/// </summary>
		public static async Task<Tuple<byte[], string>> CapturarImagem_Camera()
		{
			byte[] imgRetorno = null;
			string msgRetorno = "ok";

			try
			{
				await CrossMedia.Current.Initialize();

				if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
				{
					msgRetorno = "erro";
					return Tuple.Create(imgRetorno, msgRetorno);
				}

				var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
				{
					CompressionQuality = 70,
					AllowCropping = true,
					DefaultCamera = CameraDevice.Rear,
					SaveToAlbum = false,
					PhotoSize = PhotoSize.Small,
					RotateImage = true
				});

				if (file == null)
				{
					imgRetorno = null;
				}
				else {
					imgRetorno = StreamToByteArray(file.GetStreamWithImageRotatedForExternalStorage());
				}

				return Tuple.Create(imgRetorno, msgRetorno);
			}
			catch (Exception ex)
			{
				// The message is still "ok" here, so the caller sees an exception the same way as
				// a cancel: null bytes with "ok".
				return Tuple.Create(imgRetorno, msgRetorno);
			}
		}

		/// <summary>
		/// Runs the same camera availability check as the camera variant before opening the picker.
		/// On an exception it returns the exception message in place of "ok".
		/// </summary>
		public static async Task<Tuple<byte[], string>> CapturarImagem_Galeria()
		{
			byte[] imgRetorno = null;
			string msgRetorno = "ok";

			try
			{
				await CrossMedia.Current.Initialize();

				if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
				{
					msgRetorno = "erro";
					return Tuple.Create(imgRetorno, msgRetorno);
				}

				var file = await CrossMedia.Current.PickPhotoAsync(
				 new PickMediaOptions()
				 {
					 PhotoSize = PhotoSize.Small,
					 CompressionQuality = 70,
					 RotateImage = true
				 }
			 );

				if (file == null)
				{
					imgRetorno = null;
				}
				else {
					imgRetorno = StreamToByteArray(file.GetStreamWithImageRotatedForExternalStorage());
				}

				return Tuple.Create(imgRetorno, msgRetorno);
			}
			catch (Exception ex)
			{
				return Tuple.Create(imgRetorno, ex.Message);
			}
		}

		/// <summary>
		/// Stream.CopyTo copies from the stream's current position to its end. Only the
		/// MemoryStream is disposed here; the input stream is left open.
		/// </summary>
		public static byte[] StreamToByteArray(Stream stream)
		{
			using (MemoryStream memoryStream = new MemoryStream())
			{
				stream.CopyTo(memoryStream);
				return memoryStream.ToArray();
			}
		}

		/// <summary>
		/// Extension method. The lambda builds a new MemoryStream over the same array each time
		/// Forms asks for the stream, so the image can be loaded more than once.
		/// </summary>
		public static ImageSource ByteArrayToImageSource(this byte[] ImgEmBytes)
		{
			return ImageSource.FromStream(() => new System.IO.MemoryStream(ImgEmBytes));
		}

		/// <summary>
		/// Método que redimensiona uma imagem baseada na largura e altura informadas.
		/// </summary>
		private static byte[] ResizeImage(byte[] img, float Largura, float Altura)
		{
			return DependencyService.Get<IImagem>().RedimensionarImagem(img, Largura, Altura);
		}

		/// <summary>
		/// Método que redimensiona uma imagem baseada no array de bytes da imagem. Retorna a mesma imagem caso tenha até 512000 bytes.
		/// Utiliza a implementação da plataforma para realizar o resize dos bytes.
		/// </summary>
		public static byte[] ResizeImageBytes(byte[] img)
		{
            // Size threshold in bytes. A 600000-byte image goes to the platform resize. A
            // 512000-byte image is returned unchanged as the same array.
            if (img.Length > 512000)
			{
				return DependencyService.Get<IImagem>().RedimensionarBytesImagem(img);
			}
            else
                return img;
		}

		/// <summary>
		/// Shows camera and gallery options plus cancel. It returns null when the sheet is
		/// dismissed (null answer) or cancelled. Otherwise it returns whatever the chosen helper
		/// left in ImagemCapturada, which is null if that helper failed.
		/// </summary>
		public async static Task<byte[]> CapturarImagem(ContentPage page)
		{
			ImagemCapturada = null;

			var lblCancelar = LangHelperPCL.GetText("lblCancelar");
			var opcoes = new string[2];
			opcoes[0] = LangHelperPCL.GetText("lblCamera");
			opcoes[1] = LangHelperPCL.GetText("lblGaleria");

			var opcao = await page.DisplayActionSheet(LangHelperPCL.GetText("lblModoCapturaImagem"), lblCancelar, null, opcoes);

			if (opcao == null || opcao == lblCancelar)
				return null;

			// The choice is matched by its localized display text. Any answer other than the
			// camera text goes to the gallery.
			if (opcao == opcoes[0])
			{
				await TirarFotoCamera();
			}
			else {
				await SelecionarFotoGaleria();
			}

			return ImagemCapturada;
		}

		/// <summary>
		/// Takes a photo without cropping. Every exception is swallowed, so ImagemCapturada stays
		/// null and CapturarImagem returns null.
		/// </summary>
		static async Task TirarFotoCamera()
		{
			try
			{
				await CrossMedia.Current.Initialize();

				if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
				{
					return;
				}

				var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
				{
					 CompressionQuality = 70,
					 AllowCropping = false,
					 DefaultCamera = CameraDevice.Rear,
					 SaveToAlbum = false,
					 PhotoSize = PhotoSize.Small,
					 RotateImage = true

				});

				if (file == null)
				{
					return;
				}

				ImagemCapturada = StreamToByteArray(file.GetStreamWithImageRotatedForExternalStorage());
			}
			catch (Exception ex)
			{

			}

		}

		static async Task SelecionarFotoGaleria()
		{
			try
			{
				await CrossMedia.Current.Initialize();

				if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
				{
					return;
				}

				var file = await CrossMedia.Current.PickPhotoAsync(
					new PickMediaOptions()
					{
						PhotoSize = PhotoSize.Small,
						CompressionQuality = 70,
						RotateImage = true
					}
				);

				if (file == null)
				{
					return;
				}

				ImagemCapturada = StreamToByteArray(file.GetStreamWithImageRotatedForExternalStorage());
			}
			catch (Exception ex)
			{

			}
		}

		/// <summary>
		/// Uses a 15-second timeout and creates a new HttpClient per call. It returns the content
		/// bytes only for 200 OK. Any other status, a timeout or any exception gives null.
		/// </summary>
		public async static Task<byte[]> BaixarImagem(string imageUrl)
		{
			var httpClient = new System.Net.Http.HttpClient
										{ 
											Timeout = TimeSpan.FromSeconds(15)
										};

			try
			{
										
				using (var httpResponse = await httpClient.GetAsync(imageUrl))
				{
					if (httpResponse.StatusCode == HttpStatusCode.OK)
					{
						return await httpResponse.Content.ReadAsByteArrayAsync();
					}

					return null;
				}
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
