/*
 * Holds one profile place and notifies bound views of changes. Setting Profile raises notices for
 * both Profile and IsEmpty, because IsEmpty is computed from the same field.
 */
using System.ComponentModel;

namespace CBProFirmwareUtils
{
    /// <summary>
    /// One custom profile place on the device; a null Profile is an empty slot.
    /// </summary>
    public class Slot : INotifyPropertyChanged
    {
        Profile _profile;

        public event PropertyChangedEventHandler PropertyChanged;
        void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public Profile Profile
        {
            get
            {
                return _profile;
            }

            set
            {
                // A value that compares equal to the current one raises no notices.
                if (_profile != value)
                {
                    _profile = value;
                    NotifyPropertyChanged("Profile");
                    NotifyPropertyChanged("IsEmpty");
                }
            }
        }

        public bool IsEmpty
        {
            get { return _profile == null; }
        }
    }
}
