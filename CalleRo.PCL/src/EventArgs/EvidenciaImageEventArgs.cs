/*
 * Event payload pairing a Xamarin.Forms Label with an image file path.
 */
using System;
using Xamarin.Forms;

namespace CalleRo.PCL.EvenArgs
{
    public class EvidenciaImageEventArgs : System.EventArgs
    {
        public Label labelSelecionado { get; set; }
        public string FilePath { get; set; }
    }
}
