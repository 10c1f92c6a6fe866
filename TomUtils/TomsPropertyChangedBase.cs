using System.ComponentModel;

namespace TomUtils
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged by name, and offers two handlers that hand
    /// a child's change on, either as the child's (Forwarder) or as this object's (Stealer).
    /// </summary>
    public class TomsPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void PropertyChangedForwarder(object sender, PropertyChangedEventArgs e)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(sender, e);
        }

        protected void PropertyChangedStealer(object sender, PropertyChangedEventArgs e)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, e);
        }
    }
}
