/*
 * Holds one cleaning profile for data binding and JSON storage: a name, a slot index, an editable
 * flag, three cycle settings and a lockout time. Only Name, Error and HasError raise
 * PropertyChanged. Validation is supplied from outside: whatever sets Error makes that message the
 * error for the Name field through IDataErrorInfo, and HasError follows it. The JsonProperty
 * orders fix the serialized field order, while Error and HasError are left out of the JSON.
 */
using System.ComponentModel;
using Newtonsoft.Json;

namespace CBProFirmwareUtils
{
    public class Profile : INotifyPropertyChanged, IDataErrorInfo
    {
        string _name;

        public event PropertyChangedEventHandler PropertyChanged;
        void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Constructor & methods
        public Profile()
        {
            // The three cycle objects are created only here and have private setters, so CopyFrom
            // updates them in place and anything holding a reference to them sees the copied
            // values.
            PreClean = new ProfileCycle();
            Clean = new ProfileCycle();
            // Clean starts with Repeats at 0, while PreClean and PostClean keep whatever
            // ProfileCycle sets by default.
            Clean.Repeats = 0;
            PostClean = new ProfileCycle();

            // Because _name starts as null, this assignment raises PropertyChanged, and Name never
            // starts out null.
            Name = "";
        }
        #endregion

        #region Profile items
        [JsonProperty(Order=0)]
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                if (_name != value)
                {
                    _name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }
        [JsonProperty(Order=1)]
        public int SlotIndex { get; set; }
        [JsonProperty(Order=2)]
        public bool Editable { get; set; }
        [JsonProperty(Order=3)]
        public ProfileCycle PreClean { get; private set; }
        [JsonProperty(Order=4)]
        public ProfileCycle Clean { get; private set; }
        [JsonProperty(Order=5)]
        public ProfileCycle PostClean { get; private set; }
        [JsonProperty(Order=6)]
        public int LockoutTime { get; set; }

        /// <summary>
        /// Copies every serialized value from src, which must not be null; Error and HasError are
        /// not copied.
        /// </summary>
        public void CopyFrom(Profile src)
        {
            Name = src.Name;
            SlotIndex = src.SlotIndex;
            Editable = src.Editable;
            PreClean.CopyFrom(src.PreClean);
            Clean.CopyFrom(src.Clean);
            PostClean.CopyFrom(src.PostClean);
            LockoutTime = src.LockoutTime;
        }
        #endregion

        #region IDataErrorInfo

        /// <summary>
        /// Only the Name column can report an error; every other column returns null, which means
        /// it is valid.
        /// </summary>
        string IDataErrorInfo.this[string columnName]
        {
            get
            {
                switch(columnName)
                {
                    case "Name":
                        return Error;
                }
                return null;
            }
        }

        [JsonIgnore]
        public string Error
        {
            get
            {
                return _error;
            }

            set
            {
                if (_error != value)
                {
                    _error = value;
                    NotifyPropertyChanged("Error");
                    // Any non-null message, even an empty string, sets HasError to true; only null
                    // clears it.
                    HasError = value != null;
                }
            }
        }
        [JsonIgnore]
        public bool HasError
        {
            get
            {
                return _hasError;
            }

            // The setter is private, so HasError changes only when Error is set.
            private set
            {
                if (_hasError != value)
                {
                    _hasError = value;
                    NotifyPropertyChanged("HasError");
                }
            }
        }
        #endregion
        string _error;
        bool _hasError;
    }
}
