// Stand-in for SfChipGroup of the Syncfusion buttons (Syncfusion.XForms.Buttons): shows one chip (a label with
// the item's DisplayMemberPath) per item of ItemsSource inside ChipLayout.
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public enum SfChipsType { Input }

    public class SfChipGroup : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfChipGroup), null,
                propertyChanged: (b, antigo, novo) => ((SfChipGroup)b).Montar());

        string displayMemberPath;
        Thickness chipPadding;

        public SfChipGroup()
        {
            ChipLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        // Kept only: there is no chip behaviour that depends on the type here.
        public SfChipsType Type { get; set; }
        public string DisplayMemberPath { get { return displayMemberPath; } set { displayMemberPath = value; Montar(); } }
        // Space around each chip.
        public Thickness ChipPadding { get { return chipPadding; } set { chipPadding = value; Montar(); } }

        public Layout<View> ChipLayout
        {
            get { return (Layout<View>)Content; }
            set { Content = value; Montar(); }
        }

        void Montar()
        {
            var layout = ChipLayout;
            if (layout == null)
                return;
            layout.Children.Clear();
            if (ItemsSource == null)
                return;
            foreach (var item in ItemsSource)
            {
                var chip = new Label { BindingContext = item, Margin = ChipPadding };
                chip.SetBinding(Label.TextProperty, string.IsNullOrEmpty(DisplayMemberPath) ? "." : DisplayMemberPath);
                layout.Children.Add(chip);
            }
        }
    }
}
