/*
 * Entry subclass with no members of its own; only its type differs.
 */
using Xamarin.Forms;

namespace CalleRo.PCL.Controls.EntryComponents
{
    public class EntryInvisivel : Entry
    {
    }
}
