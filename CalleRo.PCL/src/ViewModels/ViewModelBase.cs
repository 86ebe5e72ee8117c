using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace CalleRo.PCL.ViewModels
{
    /// <summary>
    /// Base of the page view models: the page's message service and navigation, and the busy and
    /// enabled state its views bind to (LockControls true = controls enabled).
    /// </summary>
    public class ViewModelBase<T> : INotifyPropertyChanged
    {
        private bool _isBusy;
        private bool _lockControls = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public IMessage Message { get; set; }

        public INavigation Navigation { get; set; }

        public bool isBusy
        {
            get { return _isBusy; }
            set { _isBusy = value; OnPropertyChanged(); }
        }

        public bool LockControls
        {
            get { return _lockControls; }
            set { _lockControls = value; OnPropertyChanged(); }
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
