/*
 * An Image subclass with a bindable Tag property, so any object can be attached to the image and
 * read back through the binding system.
 */
using Xamarin.Forms;

namespace CalleRo
{
    public class CalleRoImage: Image
    {
        public static readonly BindableProperty TagProperty = BindableProperty.Create(nameof(Tag), typeof(object), typeof(object));

        public object Tag
        {
            // Returns whatever was last stored through SetValue, or the property default if
            // nothing was set.
            get { return (object) GetValue(TagProperty); }
            set { SetValue(TagProperty, value); }
        }

        public static readonly BindableProperty ByteArrayImgProperty = BindableProperty.Create("ByteArrayImg", typeof(byte[]), typeof(byte[]));
    }
}
