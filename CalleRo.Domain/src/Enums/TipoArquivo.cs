/*
 * File type codes numbered 1 to 9, ending with Outro.
 */
namespace CalleRo.Domain.Enums
{
    public enum TipoArquivo
    {
        Imagem = 1,
        Gif = 2,
        Txt = 3,
        PDF = 4,
        Word = 5,
        Excel = 6,
        PPT = 7,
        XML = 8,
        Outro = 9
    }
}
