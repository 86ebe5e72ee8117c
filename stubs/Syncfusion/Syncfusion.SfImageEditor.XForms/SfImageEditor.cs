// Stand-in for SfImageEditor of the Syncfusion image editor (Syncfusion.SfImageEditor.XForms), which NuGet does
// not serve. It shows the image it was given (Source); there are no drawing tools, so Save hands that image, as
// it is, to the ImageSaving handlers as a stream. Nothing is written to a gallery: there is none here.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using Xamarin.Forms;

namespace Syncfusion.SfImageEditor.XForms
{
    public class SfImageEditor : ContentView
    {
        readonly Image imagem = new Image();
        readonly Dictionary<string, bool> itensVisiveis = new Dictionary<string, bool>();

        public SfImageEditor()
        {
            Content = imagem;
        }

        public ImageSource Source
        {
            get { return imagem.Source; }
            set { imagem.Source = value; }
        }

        public ObservableCollection<Color> ColorPalette { get; } = new ObservableCollection<Color>();
        public ToolbarSettings ToolbarSettings { get; set; } = new ToolbarSettings();

        public event EventHandler<ImageSavingEventArgs> ImageSaving;

        // Recorded only: this editor has no toolbar.
        public void SetToolbarItemVisibility(string name, bool visible)
        {
            itensVisiveis[name] = visible;
        }

        /// <summary>Raises ImageSaving with the current image; does nothing when there is no image.</summary>
        public void Save()
        {
            using (var fluxo = AbrirImagem())
            {
                if (fluxo == null)
                    return;
                ImageSaving?.Invoke(this, new ImageSavingEventArgs(fluxo));
            }
        }

        Stream AbrirImagem()
        {
            switch (Source)
            {
                case StreamImageSource s:
                    return s.Stream(CancellationToken.None).GetAwaiter().GetResult();
                case FileImageSource f:
                    return File.OpenRead(f.File);
                default:
                    return null;
            }
        }
    }

    public class ImageSavingEventArgs : EventArgs
    {
        public ImageSavingEventArgs(Stream stream)
        {
            Stream = stream;
        }

        // Set true by a handler that stores the image itself.
        public bool Cancel { get; set; }
        public Stream Stream { get; }
    }

    public class ToolbarSettings
    {
        public double HeaderToolbarHeight { get; set; }
    }
}
