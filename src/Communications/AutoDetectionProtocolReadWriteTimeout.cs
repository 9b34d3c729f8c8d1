/*
 * Holds a read/write timeout in milliseconds, loaded from application settings on construction and
 * written back only when SaveChanges is called. Each assignment to Value stores the number even
 * when out of range, then sets IsValid and the error text and raises PropertyChanged, so a bound
 * view can show the range message through IDataErrorInfo.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CommonMxCommunication.Properties;
using Configurer.CommonObjects.Interfaces;
using Jalmenex.Configurer.Localization.Properties;
using Resources = Jalmenex.Configurer.Localization.Properties.Resources;

namespace CommonMxCommunication.Communications
{
    public class AutoDetectionProtocolReadWriteTimeout : ITimeout, INotifyPropertyChanged, IDataErrorInfo
    {
        /// <summary>
        /// Inclusive bounds used by IsInRange and inserted into the tip message, so 1500 and 300000
        /// are both valid.
        /// </summary>
        private const int Min = 1500;
        private const int Max = 300000;
        private string _error;
        private int _value;

        public event PropertyChangedEventHandler PropertyChanged;

        public int Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                if (IsInRange(value))
                {
                    IsValid = true;
                    _error = string.Empty;
                }
                else
                {
                    IsValid = false;
                    _error = string.Format(Resources.CommonSettingsProtocolReadWriteTimeoutTip, Min, Max);
                }

                // Raised after IsValid and the error text are updated, so handlers see a
                // consistent state.
                OnPropertyChanged();
            }
        }
		
        public bool IsValid { get; set; }
		
        public AutoDetectionProtocolReadWriteTimeout()
        {
            // An empty or missing setting falls back to Min; a non-numeric string makes int.Parse
            // throw here.
            Value = !string.IsNullOrEmpty(Settings.Default.AutoDetectionProtocolReadWriteTimeout) ? int.Parse(Settings.Default.AutoDetectionProtocolReadWriteTimeout) : Min;
        }

        private bool IsInRange(int value)
        {
            if (value < Min)
            {
                return false;
            }

            if (value > Max)
            {
                return false;
            }

            return true;
        }

        public void SaveChanges()
        {
            // Stores the current Value whether or not IsValid is set.
            Settings.Default.AutoDetectionProtocolReadWriteTimeout = Value.ToString();
            Settings.Default.Save();
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region IDataErrorInfo

        /// <summary>
        /// Every column name gets the same message, because Value is the only property this class
        /// validates.
        /// </summary>
        public string this[string columnName] => _error;

        public string Error => _error;

        #endregion
    }
}
