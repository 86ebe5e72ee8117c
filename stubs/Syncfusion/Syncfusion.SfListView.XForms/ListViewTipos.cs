// Stand-in for the small types of the Syncfusion list view (Syncfusion.ListView.XForms) that the app names:
// event args, enums, the drag-and-drop and auto-scroll settings and the layout managers of SfListView.
using System;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(ItemType itemType, object itemData)
        {
            ItemType = itemType;
            ItemData = itemData;
        }

        public ItemType ItemType { get; }
        public object ItemData { get; }
    }

    public enum ItemType { Record }

    public class ItemDraggingEventArgs : EventArgs
    {
    }

    public enum SelectionMode { None, SingleDeselect, Multiple }

    public enum AutoFitMode { None, DynamicHeight }

    public enum DragStartMode { None, OnDragIndicator }

    public class DragDropController
    {
        // When true a drop moves the item inside the list's ItemsSource as well.
        public bool UpdateSource { get; set; }
    }

    // Kept only: a drag here does not scroll.
    public class AutoScroller
    {
        public TimeSpan Interval { get; set; }
    }

    public abstract class LayoutBase
    {
    }

    public class GridLayout : LayoutBase
    {
        public int SpanCount { get; set; } = 1;
    }

    // The handle a row shows while reordering; it names the list it drags rows of.
    public class DragIndicatorView : ContentView
    {
        public SfListView ListView { get; set; }
    }
}
