/*
 * Contract for image handling: fetching images for Perigo lists, resizing image bytes, and saving,
 * loading or deleting named images in a reported directory.
 */
using CalleRo.Domain.Entidades;
using System.Collections.Generic;

namespace CalleRo.PCL.Dependency
{
    public interface IImagem
    {
        List<Perigo> BaixarImgPerigos(List<Perigo> Perigos);

        byte[] RedimensionarBytesImagem(byte[] imagem);

        byte[] RedimensionarImagem(byte[] imagem, float Largura, float Altura);

        void ExcluirImagem(string NomeImg);

        void SalvarImagem(byte[] Imagem, string NomeImg);

        byte[] CarregarImagem(string NomeImg);

        string GetDiretorioImagens();

    }
}
