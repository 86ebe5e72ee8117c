/*
 * Toolbar whose back button pops the current page until a VoltarClicked subscriber replaces that
 * behaviour, and which switches to a menu button once MenuClicked gets a handler.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Controls
{
	[XamlCompilationAttribute(XamlCompilationOptions.Compile)]
	public partial class CalleRoToolbar : StackLayout 
	{	
		public event EventHandler VoltarClicked
		{
			add
			{
				// Detaching the pop handler first means the subscriber's handler replaces the pop
				// rather than running beside it.
				btnVoltar.Clicked -= btnVoltar_Clicked;
				btnVoltar.Clicked += value.Invoke;
			}
			remove
			{
				// no-op
			}
		}

		public event EventHandler MenuClicked
		{
			add
			{
				btnMenu.Clicked += value.Invoke;
				// Subscribing swaps the buttons, leaving only the menu button visible.
				btnVoltar.IsVisible = false;
				btnMenu.IsVisible = true;
			}
			remove
			{
				// no-op
			}
		}

		public CalleRoToolbar()
		{
			InitializeComponent ();
		}

		void btnVoltar_Clicked(object sender, EventArgs e)
		{
			this.Navigation.PopAsync ();
		}
	}
}
