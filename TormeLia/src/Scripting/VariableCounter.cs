/*
 * Holds a watched variable's latest value as text and tells listeners when it changes. Both
 * UpdateValue overloads raise PropertyChanged for Title only when the stored text actually
 * differs, so repeating a value refreshes nothing. Title and ToString render the value as "key:
 * [value]". Two counters are equal when their keys match.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Globalization;

namespace TormeLia.Scripting
{
    public class VariableCounter: IEquatable<VariableCounter>, INotifyPropertyChanged
    {
        public string variableKey;
        private string variableValue;
        public WATCHVAR_TYPE variableType;
        public string arrayName;

        public bool Selected { get; set; }
        public ObservableCollection<VariableCounter> Children { get; set; }
     

        public VariableCounter(string variableKey, WATCHVAR_TYPE type)
        {
            this.variableKey = variableKey;
            variableType = type;
            // Only non-ARRAY types get an empty Children collection; an ARRAY counter leaves it
            // null unless it is set from outside.
            if (type != WATCHVAR_TYPE.ARRAY)
            {
                Children = new ObservableCollection<VariableCounter>();
            }
        }

        public bool Equals(VariableCounter other)
        {
            return variableKey.Equals(other.variableKey);
        }

        public void UpdateValue(string newVal)
        {
            // The null check makes the first update always store the value and notify, and it also
            // avoids calling Equals on null.
            if (variableValue == null || !variableValue.Equals(newVal))
            {
                variableValue = newVal;
                NotifyPropertyChanged("Title");
            }
        }

        public void UpdateValue(double newVal)
        {
            // "F6" with the invariant culture gives six decimals and a dot, so 1.5 becomes
            // "1.500000"; changes smaller than the sixth decimal give the same text and raise no
            // notification.
            string asString = newVal.ToString("F6", CultureInfo.InvariantCulture);
            if (variableValue == null || !variableValue.Equals(asString))
            {
                variableValue = asString;
                NotifyPropertyChanged("Title");
            }
        }
        #region Display
        public override string ToString()
        {
            return $"{variableKey}: [{variableValue}]";
        }

        public string Title
        {
            get
            {
                // This is the property named in change notifications, so bindings to Title refresh
                // on each real value change.
                return $"{variableKey}: [{variableValue}]";
            }
        }
        #endregion

        #region Observer
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        #endregion
    }
}
