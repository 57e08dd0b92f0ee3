/*
 * Keeps an int Value and the entry's text in step in both directions. Two flags stop the loop.
 * m_blnEditing marks a Value that came from typing, so the text is not rewritten under the user.
 * m_blnShowing marks text that came from Value, so it is not parsed back. Text that does not parse
 * keeps the last good Value and clears IsValid.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace com.valtatia.ProofOfDelivery.CustomControls
{
    /// <summary>
    /// Entry for a count. Typing a whole number of 0 or more sets Value; anything else leaves
    /// Value alone and makes IsValid false. ValueChanged follows every edit of the text.
    /// </summary>
    public class NumericEntry : Entry
    {
        #region *** BindableProperty ***
        /// <summary>
        /// TwoWay by default, so a binding gets typed values back without setting Mode.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create("Value", typeof(int), typeof(NumericEntry), defaultValue: 0, defaultBindingMode: BindingMode.TwoWay, propertyChanged: ValuePropertyChanged);

        /// <summary>
        /// A value set from outside is shown, unless it came from the text being typed.
        /// </summary>
        private static void ValuePropertyChanged(BindableObject boBindable, object objOldValue, object objNewValue)
        {
            NumericEntry neEntry = (NumericEntry)boBindable;
            if (!neEntry.m_blnEditing)
            {
                neEntry.m_blnShowing = true;
                // Written with the invariant culture so the shown text parses back by the same
                // rules used while typing.
                neEntry.Text = ((int)objNewValue).ToString(CultureInfo.InvariantCulture);
                neEntry.IsValid = true;
                neEntry.m_blnShowing = false;
            }
        }
        #endregion

        public class ValueChangedEventArgs : EventArgs
        {
        }

        public event EventHandler<ValueChangedEventArgs> ValueChanged;

        private bool m_blnEditing;
        private bool m_blnShowing;

        #region *** Properties ***
        public int Value
        {
            get
            {
                return (int)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        public bool IsValid { get; private set; } = true;
        #endregion

        #region *** Constructor ***
        public NumericEntry()
        {
            Keyboard = Keyboard.Numeric;
            // The flag keeps this initial text from being parsed or raising ValueChanged.
            m_blnShowing = true;
            Text = "0";
            m_blnShowing = false;
            TextChanged += NumericEntry_TextChanged;
        }
        #endregion

        #region *** Event Methods ***
        private void NumericEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!m_blnShowing)
            {
                // NumberStyles.None allows digits only: no sign, spaces or separators. So "-3", "
                // 5" and "" all fail, which is how negative and empty input are rejected; digits
                // beyond int.MaxValue fail too.
                IsValid = int.TryParse(Text, NumberStyles.None, CultureInfo.InvariantCulture, out int intValue);
                if (IsValid)
                {
                    m_blnEditing = true;
                    Value = intValue;
                    m_blnEditing = false;
                }

                // Raised after each user edit, valid or not, but not when the text changes because
                // Value was set.
                ValueChanged?.Invoke(this, new ValueChangedEventArgs());
            }
        }
        #endregion
    }
}
