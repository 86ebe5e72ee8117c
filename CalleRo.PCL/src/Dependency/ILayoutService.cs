/*
 * Contract to hide or show the toolbar logo.
 */
namespace CalleRo.PCL.Dependency
{
    public interface ILayoutService
    {
        void HideToolbarLogo();

        void ShowToolbarLogo();
    }
}
