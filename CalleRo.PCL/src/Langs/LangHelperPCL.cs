/*
 * Maps the current language code to a localized resource lookup or to a language suffix on a text.
 * The code comes from LanguageHelper.Lang, upper-cased, and both methods switch on the same seven
 * codes.
 */
using System;
using System.Text;
using CalleRo.Domain.Entidades;
using Xamarin.Forms;

namespace CalleRo.PCL.Langs
{
    public static class LangHelperPCL
    {
        public static string GetText(string label)
        {
            // Upper-casing lets "ptBR" and "PTBR" both match; a null Lang throws here.
            string valor = LanguageHelper.Lang.ToUpper();
            // Returned unchanged only when the code matches none of the cases; a matching resource
            // file that lacks the label makes GetString return null instead.
            string textoRetorno = "#No text available";

            switch (valor)
            {
                case "PTBR": textoRetorno = AppResources.ResourceManager.GetString(label); break;
                case "ENUS": textoRetorno = Langs.Resource_Ingles.ResourceManager.GetString(label); break;
                case "ESES": textoRetorno = Langs.Resource_Espanhol.ResourceManager.GetString(label); break;
                case "ITIT": textoRetorno = Langs.Resource_Italiano.ResourceManager.GetString(label); break;
                case "SKSK": textoRetorno = Langs.Resource_Eslovaco.ResourceManager.GetString(label); break;
                case "RURU": textoRetorno = Langs.Resource_Russo.ResourceManager.GetString(label); break;
                case "ZHHANS": textoRetorno = Langs.Resource_Chines.ResourceManager.GetString(label); break;
            }

            return textoRetorno; 
        }

        public static string RetornarConcateamentoDescricaoComidioma (string texto){

            string valor = LanguageHelper.Lang.ToUpper();

            // Example: "Nome" with Lang "zhHans" becomes "Nome_zhHans"; any unmatched code returns
            // the text unchanged.
            switch (valor)
            {
                case "PTBR": texto = texto + "_ptBR"; break;
                case "ENUS": texto = texto + "_enUS"; break;
                case "ESES": texto = texto + "_esES"; break;
                case "ITIT": texto = texto + "_itIT"; break;
                case "SKSK": texto = texto + "_skSK"; break;
                case "RURU": texto = texto + "_ruRU"; break;
                case "ZHHANS": texto = texto + "_zhHans"; break;
            }

            return texto;
        }
    }
}
