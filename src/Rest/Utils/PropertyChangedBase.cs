using System.ComponentModel;

namespace CALRIRIX.Business.Rest.Utils
{
    /// <summary>
    /// Base of the REST models that screens bind to: raises PropertyChanged by property name.
    /// </summary>
    public abstract class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
