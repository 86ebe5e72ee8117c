/*
 * Returns the text after the last '/' of a URL as the file name.
 */
using System;
using System.Linq;

namespace CalleRo.PCL.Auxiliar
{
	public static class DownloadAuxiliar
	{
		public static string RetornarNomeArquivo(string URL)
		{
			return URL.Split('/').Last();
		}
	}
}
