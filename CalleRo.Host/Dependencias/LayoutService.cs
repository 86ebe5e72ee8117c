// Stand-in for the phone's native toolbar logo; the text screen has no native toolbar.
using CalleRo.PCL.Dependency;

namespace CalleRo.Host.Dependencias
{
    public class LayoutService : ILayoutService
    {
        /// <summary>Whether the toolbar logo is shown (the native toolbar shows it at first).</summary>
        public bool LogoVisivel { get; private set; } = true;

        public void HideToolbarLogo()
        {
            LogoVisivel = false;
        }

        public void ShowToolbarLogo()
        {
            LogoVisivel = true;
        }
    }
}
