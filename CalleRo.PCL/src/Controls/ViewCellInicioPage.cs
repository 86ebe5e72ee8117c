/*
 * List cell that adds a string Tag as a bindable property, so it can be set through a binding.
 */
using Xamarin.Forms;

namespace CalleRo.PCL.Controls
{
    public class ViewCellInicioPage : ViewCell
    {
        public string Tag
        {
            get { return (string)GetValue(TagProperty); }
            set { SetValue(TagProperty, value); }
        }

        /// <summary>
        /// The default value is null, so Tag reads null until it is set or bound.
        /// </summary>
        public static readonly BindableProperty TagProperty =
            BindableProperty.Create("Tag", typeof(string), typeof(string), null);
    }
}
