/*
 * Shows an int Value in a label between + and - buttons stacked vertically. The buttons change
 * Value, and the property-changed callback updates the label, so a bound value changed elsewhere
 * is shown too.
 */
using Xamarin.Forms;

namespace com.valtatia.ProofOfDelivery.CustomControls
{
    /// <summary>
    /// A count shown between an up and a down button; it never goes below 0.
    /// </summary>
    public class NumericUpDown : ContentView
    {
        #region *** BindableProperty ***
        public static readonly BindableProperty ValueProperty = BindableProperty.Create("Value", typeof(int), typeof(NumericUpDown), defaultValue: 0, defaultBindingMode: BindingMode.TwoWay, propertyChanged: ValuePropertyChanged);

        /// <summary>
        /// Also runs for values set by a binding, which may be negative; only the down button keeps
        /// the floor of 0.
        /// </summary>
        private static void ValuePropertyChanged(BindableObject boBindable, object objOldValue, object objNewValue)
        {
            ((NumericUpDown)boBindable).m_lblValue.Text = objNewValue.ToString();
        }
        #endregion

        private readonly Label m_lblValue;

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
        #endregion

        #region *** Constructor ***
        public NumericUpDown()
        {
            Button butUp = new Button { Text = "+" };
            Button butDown = new Button { Text = "-" };
            // Starts as "0" to match the property's default, because the callback runs only when
            // the value changes.
            m_lblValue = new Label { Text = "0", FontSize = 24, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.FillAndExpand };

            butUp.Clicked += (sender, e) => ++Value;
            butDown.Clicked += (sender, e) =>
            {
                // At 0 the press is ignored, so this button never takes Value below 0.
                if (Value > 0)
                    --Value;
            };

            Content = new StackLayout { Spacing = 0, Children = { butUp, m_lblValue, butDown } };
        }
        #endregion
    }
}
