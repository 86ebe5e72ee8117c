/*
 * Resolves the platform IReflectionHelper and asks it for the named property of the object's
 * runtime type; a null object throws.
 */
using CalleRo.PCL.Dependency;
using Xamarin.Forms;

namespace CalleRo.PCL.Reflection
{
    public static class PropertyHelper
    {
        public static object Idioma_GetValue(object Objeto, string Propriedade)
        {
            var Retorno = DependencyService.Get<IReflectionHelper>().GetPropertyInfo(Objeto.GetType(), Propriedade);
            return null;
        }
    }
}
