/*
 * The Convert half: an enum value becomes the text of its [Description] attribute, or its name
 * when it has none. Anything that is no enum comes back as it is.
 */
using System.ComponentModel;
using System.Globalization;

namespace SyriNex.WPF
{
    public partial class EnumDescriptionToStringConverter
    {
        public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is not Enum eValue)
                return value;

            string sName = eValue.ToString();
            var xField = eValue.GetType().GetField(sName);
            var xAttribute = xField is null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(xField, typeof(DescriptionAttribute));
            return xAttribute?.Description ?? sName;
        }
    }
}
