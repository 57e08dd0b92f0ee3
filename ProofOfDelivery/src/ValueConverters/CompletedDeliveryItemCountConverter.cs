using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace com.valtatia.ProofOfDelivery.ValueConverters
{
    /// <summary>
    /// Shows how many items a collection holds; no collection counts as 0.
    /// </summary>
    public class CompletedDeliveryItemCountConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as ICollection)?.Count ?? 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
