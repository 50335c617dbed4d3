/*
 * Wraps one string in a ViewModelBase so it can be bound with change notification. The setter
 * notifies only when the text actually changes, and the constructor that takes a value assigns it
 * through that setter.
 */
namespace Autodesk.Civil.AeccExportToDwgDgn.ViewModel
{
    public class ViewModelString : ViewModelBase
    {
        private string _valueString = string.Empty;

        public ViewModelString()
        {
        }

        public ViewModelString(string inValue)
        {
            ValueString = inValue;
        }

        public string ValueString
        {
            get
            {
                return _valueString;
            }
            set
            {
                if (_valueString != value)
                {
                    _valueString = value;
                    NotifyPropertyChanged("ValueString");
                }
            }
        }
    }
}
