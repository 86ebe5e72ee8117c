/*
 * Event payload carrying an image file path and an integer evidence position.
 */
using System;

namespace CalleRo.PCL.EvenArgs
{
    public class ImagemEvidenciaEventArgs:System.EventArgs
    {
        public string FilePath { get; set; }
        public int PosicaoEvidencia { get; set; }
    }
}
