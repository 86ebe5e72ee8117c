/*
 * A menu entry whose Title is resolved once, in the constructor, from the resource manager
 * matching the current language code. Callers set Icon and TargetType themselves.
 */
using CalleRo.PCL.Pages;
using System;
using System.Text;
using Xamarin.Forms;

namespace NavigationMasterDetail.MenuItems
{
    public class MasterPageItem
    {
        public string Title { get; private set; }
        public string Icon { get; set; }
        public Type TargetType { get; set; }

        public MasterPageItem(string resource)
        {
            string result = "";
            // The code is upper-cased before matching, so "ptBR" and "PTBR" both pick
            // AppResources. An unlisted code leaves Title as an empty string, and a key missing
            // from the chosen resources makes GetString return null.
            switch (CalleRo.Domain.Entidades.LanguageHelper.Lang.ToUpper())
            {
                case "PTBR":
                    result = CalleRo.PCL.Langs.AppResources.ResourceManager.GetString(resource);
                    break;
                case "ENUS":
                    result = CalleRo.PCL.Langs.Resource_Ingles.ResourceManager.GetString(resource);
                    break;
                case "ESES":
                    result = CalleRo.PCL.Langs.Resource_Espanhol.ResourceManager.GetString(resource);
                    break;
                case "ITIT":
                    result = CalleRo.PCL.Langs.Resource_Italiano.ResourceManager.GetString(resource);
                    break;
                case "SKSK":
                    result = CalleRo.PCL.Langs.Resource_Eslovaco.ResourceManager.GetString(resource);
                    break;
                case "RURU":
                    result = CalleRo.PCL.Langs.Resource_Russo.ResourceManager.GetString(resource);
                    break;
                case "ZHHANS":
                    result = CalleRo.PCL.Langs.Resource_Chines.ResourceManager.GetString(resource);
                    break;
            }

            this.Title = result;
        }
    }

}
