using Xamarin.Forms;

namespace CalleRo
{
	/// <summary>
	/// Picker that carries the list it was filled from in Tag; ImageAlignment, ImageHeight and
	/// ImageWidth place the drop-down image the platform draws.
	/// </summary>
	public class CalleRoPicker : Picker
	{
		public object Tag { get; set; }

		public ImageAlignment ImageAlignment { get; set; }

		public int ImageHeight { get; set; }

		public int ImageWidth { get; set; }
	}

	/// <summary>
	/// Entry used as a picker: Tag holds its items, the image options as in CalleRoPicker.
	/// </summary>
	public class CalleRoPickerEntry : Entry
	{
		public object Tag { get; set; }

		public ImageAlignment ImageAlignment { get; set; }

		public int ImageHeight { get; set; }

		public int ImageWidth { get; set; }
	}
}
