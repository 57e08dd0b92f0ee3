/*
 * A Picker that keeps an integer ID in step with its selected item, reading the ID by reflection
 * from the property named ItemIDField on the type DataObjectType. Setting SelectedID, whether
 * directly or through the two-way binding whose change callback routes into the setter, finds the
 * matching item in ItemsSource and selects it. Picking an item raises a SelectedItem change, and
 * the override writes that item's ID back into the bindable property. DataObjectType and
 * ItemIDField must be set before either path runs, and the ID property must hold an int.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

using Xamarin.Forms;

namespace com.valtatia.ProofOfDelivery.CustomControls
{
    internal class IDPicker : Picker
    {
        #region *** BindablePropery ***
        public static readonly BindableProperty SelectedIDProperty = BindableProperty.Create("SelectedID", typeof(int), typeof(IDPicker), defaultValue: null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: SelectedIDValueChanged);
        
        /// <summary>
        /// Called when the bindable value changes, for example from a bound view model. It sends
        /// the new value through the SelectedID setter so that the matching item also becomes
        /// SelectedItem.
        /// </summary>
        public static void SelectedIDValueChanged (BindableObject boBindable, object objOldValue, object objNewValue)
        {
            IDPicker ipPicker;
            if ((ipPicker = boBindable as IDPicker) != null)
            {
                ipPicker.SelectedID = (int)objNewValue;
            }
        }
        #endregion

        #region *** Properties ***
        public Type DataObjectType { get; set; }

        public string ItemIDField { get; set; }

        public int SelectedID
        {
            get
            {
                return (int)GetValue(SelectedIDProperty);
            }
            set
            {
                // Uses the first item whose ID equals value; with no match, or no items yet, neither
                // SelectedID nor SelectedItem changes.
                PropertyInfo pi = DataObjectType.GetProperty(ItemIDField);
                if (pi == null || ItemsSource == null)
                    return;
                foreach (object o in ItemsSource)
                {
                    // With items whose IDs are 3, 7 and 9 and a value of 7, the second item is
                    // chosen.
                    if ((int)pi.GetValue(o) == value)
                    {
                        SetValue(SelectedIDProperty, (int)pi.GetValue(o));
                        OnPropertyChanged("SelectedID");
                        SelectedItem = o;
                        break;
                    }
                }
            }
        }
        #endregion

        #region *** Event Methods ***
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Only SelectedItem changes are handled here. A null selection leaves SelectedID at
            // its last value.
            if (propertyName == "SelectedItem")
            {
                if (SelectedItem != null)
                {
                    PropertyInfo pi = DataObjectType.GetProperty(ItemIDField);
                    if (pi != null)
                    {
                        SetValue(SelectedIDProperty, (int)pi.GetValue(SelectedItem));
                        // The nested OnPropertyChanged call with "SelectedID" re-enters this
                        // override, but it falls through because the name is not "SelectedItem".
                        OnPropertyChanged("SelectedID");
                    }
                }
            }
        }
        #endregion
    }
}
