/*
 * StackLayout with an untyped Tag property for attaching any object.
 */
using Xamarin.Forms;

namespace CalleRo.PCL.Controls
{
    public class CalleRoStackLayoutComum : StackLayout
    {
        public object Tag { get; set; }
    }
}
