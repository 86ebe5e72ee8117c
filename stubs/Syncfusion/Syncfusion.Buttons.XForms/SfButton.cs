// Stand-in for SfButton of the Syncfusion buttons (Syncfusion.XForms.Buttons), which NuGet does not serve:
// a content view that raises Clicked. There is no touch here: a host taps it with SendClicked, as a renderer would.
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class SfButton : ContentView
    {
        // Drawing only; kept.
        public bool HasShadow { get; set; }
        public Thickness CornerRadius { get; set; }

        public event EventHandler Clicked;

        /// <summary>Taps the button; a disabled button ignores it.</summary>
        public void SendClicked()
        {
            if (IsEnabled)
                Clicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
