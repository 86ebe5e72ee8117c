using System;
using System.Collections.Generic;
using System.IO;
using CalleRo.Domain.Entidades;
using CalleRo.PCL.Dependency;
using SkiaSharp;

namespace CalleRo.Host.Dependencias
{
    /// <summary>
    /// Image files in the data folder's image folder: hazard images downloaded by HTTP, resizing
    /// with SkiaSharp, save/load/delete by name.
    /// </summary>
    public class Imagem : IImagem
    {
        /// <summary>Longest side, in pixels, of an image resized without a given size.</summary>
        const int LadoMaximo = 1280;
        const int QualidadeJpeg = 85;

        readonly Disco disco;

        public Imagem(Disco disco)
        {
            this.disco = disco;
        }

        /// <summary>
        /// Downloads each hazard's image into the hazards folder under its file name; a hazard whose
        /// image arrived gets that file name as DiretorioImagem (the repositories put the folder in front).
        /// </summary>
        public List<Perigo> BaixarImgPerigos(List<Perigo> Perigos)
        {
            foreach (var perigo in Perigos)
            {
                if (string.IsNullOrEmpty(perigo.URLImagem) || string.IsNullOrEmpty(perigo.NomeImagem))
                    continue;
                if (Disco.Baixar(perigo.URLImagem, Path.Combine(disco.RetornarPastaRaizPerigos(), perigo.NomeImagem)))
                    perigo.DiretorioImagem = perigo.NomeImagem;
            }
            return Perigos;
        }

        public byte[] RedimensionarBytesImagem(byte[] imagem) => RedimensionarImagem(imagem, LadoMaximo, LadoMaximo);

        /// <summary>Scales the image down to fit Largura x Altura (keeping its proportions) and encodes it as JPEG.</summary>
        public byte[] RedimensionarImagem(byte[] imagem, float Largura, float Altura)
        {
            using (var original = SKBitmap.Decode(imagem) ?? throw new ArgumentException("not an image", nameof(imagem)))
            {
                var escala = Math.Min(1f, Math.Min(Largura / original.Width, Altura / original.Height));
                var largura = Math.Max(1, (int)Math.Round(original.Width * escala));
                var altura = Math.Max(1, (int)Math.Round(original.Height * escala));

                using (var redimensionada = original.Resize(new SKImageInfo(largura, altura), new SKSamplingOptions(SKCubicResampler.Mitchell)))
                using (var dados = redimensionada.Encode(SKEncodedImageFormat.Jpeg, QualidadeJpeg))
                    return dados.ToArray();
            }
        }

        string Arquivo(string NomeImg) => Path.Combine(GetDiretorioImagens(), NomeImg);

        public void ExcluirImagem(string NomeImg)
        {
            if (!string.IsNullOrEmpty(NomeImg))
                File.Delete(Arquivo(NomeImg));
        }

        public void SalvarImagem(byte[] Imagem, string NomeImg)
        {
            File.WriteAllBytes(Arquivo(NomeImg), Imagem);
        }

        /// <summary>The saved image's bytes, or null when there is none under that name.</summary>
        public byte[] CarregarImagem(string NomeImg) =>
            File.Exists(Arquivo(NomeImg)) ? File.ReadAllBytes(Arquivo(NomeImg)) : null;

        public string GetDiretorioImagens() => disco.RetornarPastaRaiz();
    }
}
