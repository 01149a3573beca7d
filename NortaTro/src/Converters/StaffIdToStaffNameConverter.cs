using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NortaTro.Data.Entities;
using NortaTro.Enums;
using Xamarin.Forms;

namespace NortaTro.Converters
{
    /// <summary>
    /// The staff list and a staff member's server id (GarrilixStaffId) to that staff member's name
    /// or number, as the parameter (StaffNameNumberEnum) says.
    /// </summary>
    public class StaffIdToStaffNameConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var staff = (values?.Length > 1 ? values[0] as IEnumerable<Staff> : null)?.FirstOrDefault(i => Equals(i.GarrilixId, values[1]));
            return parameter is StaffNameNumberEnum.Number ? staff?.Number : staff?.Name;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
