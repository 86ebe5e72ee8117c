using Xamarin.Forms;

namespace CalleRo
{
	/// <summary>
	/// Editor styled by App.xaml; CalleRoEditorRender is the one the platform renders with a border.
	/// </summary>
	public class CalleRoEditor : Editor
	{
	}

	public class CalleRoEditorRender : Editor
	{
	}
}
