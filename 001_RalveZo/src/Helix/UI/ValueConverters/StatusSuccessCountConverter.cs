/*
 * Counts the HelixElementStatus items in a bound sequence whose status is Success. It works
 * through bindings or through the static Convert helper, which reuses one shared instance. A null
 * value gives null rather than zero, and converting back is not supported.
 */
using RalveZo.Helix.Revit.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace RalveZo.Helix.UI.ValueConverters
{
    [ValueConversion(typeof(IEnumerable<HelixElementStatus>), typeof(int))]
    public class StatusSuccessCountConverter : IValueConverter
    {
        public static StatusSuccessCountConverter instance = new StatusSuccessCountConverter();
        public static object Convert(object value)
        {
            return instance.Convert(value, typeof(int), null, CultureInfo.CurrentCulture);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            if (value != null)
            {
                // An empty sequence gives 0, unlike null input; for example, the statuses Success,
                // another value and Success give 2.
                IEnumerable<object> statusList = (IEnumerable<object>)value;
                int count = 0;
                foreach (var status in statusList)
                {
                    var hStatus = status as HelixElementStatus;
                    if (hStatus.Status == HelixCreationStatus.Success)
                    {
                        count++;
                    }
                }

                return count;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
