/*
 * Markup extensions that let XAML supply typed literals, value converters, enum value lists and a
 * static resource lookup that does not fail. The literal extensions parse their text in
 * ProvideValue and return the result. The converter extensions return themselves from
 * ProvideValue, so the same instance receives the binding's Convert calls. Where a converter has
 * both its own property and the binding's ConverterParameter, a non-null ConverterParameter wins
 * over the property. Only IntAddExtension converts back; the other converters throw
 * NotSupportedException there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    [MarkupExtensionReturnType(typeof(double))]
    public class DoubleExtension : MarkupExtension
    {
        public DoubleExtension()
        {
        }

        public DoubleExtension(String value)
            : this()
        {
            this.Value = value;
        }

        public String Value { get; set; }

        /// <summary>
        /// Parses Value with the invariant culture, so "0.5" works whatever the UI culture is. If
        /// that fails, text of the form "a/b" is read as a fraction: "1/4" gives 0.25 and "1/0"
        /// gives positive infinity. Any other failing text, such as "abc" or "1/2/3", leaves the
        /// result at 0.0.
        /// </summary>
        public override Object ProvideValue(IServiceProvider serviceProvider)
        {
            double result = 0.0;
            try
            {
                result = double.Parse(Value, CultureInfo.InvariantCulture);
            }
            catch
            {
                String[] values = Value.Split('/');
                if (values.Length == 2)
                {
                    // Parse errors on either part of the fraction are not caught, so "x/2" throws
                    // to the caller.
                    double value1 = double.Parse(values[0], CultureInfo.InvariantCulture);
                    double value2 = double.Parse(values[1], CultureInfo.InvariantCulture);
                    result = value1 / value2;
                }
            }
            return result;
        }
    }

    [MarkupExtensionReturnType(typeof(double))]
    public class ToDoubleExtension : MarkupExtension
    {
        public ToDoubleExtension()
        {
        }

        public ToDoubleExtension(int value)
        {
            this.Value = value;
        }

        public int Value { get; set; }

        public override Object ProvideValue(IServiceProvider serviceProvider)
        {
            // Every int converts to double exactly, so 3 becomes 3.0.
            return Convert.ToDouble(Value);
        }
    }

    [MarkupExtensionReturnType(typeof(bool))]
    public class BoolExtension : MarkupExtension
    {
        public BoolExtension()
        {
        }

        public BoolExtension(String value)
            : this()
        {
            this.Value = value;
        }

        public String Value { get; set; }

        public override Object ProvideValue(IServiceProvider serviceProvider)
        {
            // bool.Parse ignores case and surrounding white space, so "true" and " True " both
            // work; any other text throws FormatException.
            return bool.Parse(this.Value);
        }
    }

    [MarkupExtensionReturnType(typeof(int))]
    public class IntExtension : MarkupExtension
    {
        public IntExtension()
        {
        }

        public IntExtension(String value)
            : this()
        {
            this.Value = value;
        }

        public String Value { get; set; }

        public override Object ProvideValue(IServiceProvider serviceProvider)
        {
            // Unlike DoubleExtension, this parses with the current culture and has no fallback, so
            // bad text throws.
            return int.Parse(this.Value);
        }
    }

    [MarkupExtensionReturnType(typeof(IValueConverter))]
    [ValueConversion(typeof(Object), typeof(bool))]
    public class ObjectEqualityExtension : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Comparison value used when the binding gives no ConverterParameter.
        /// </summary>
        public Object Parameter { get; set; }

        public ObjectEqualityExtension()
        {
        }

        public ObjectEqualityExtension(Object parameter)
        {
            this.Parameter = parameter;
        }

        public override Object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Example: with Parameter 2 and no ConverterParameter, the bound value is compared to
            // 2; a ConverterParameter of 3 replaces 2 for that binding.
            return parameter == null ? ItemsAreEqual(value, this.Parameter) : ItemsAreEqual(value, parameter);
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Strings, doubles, ints and bools compare by value only when both sides have the same one
        /// of these types. Enums compare with Equals, which is false across different enum types.
        /// Anything else falls to reference equality of the boxed objects. So int 1 against double
        /// 1.0, or int 1 against the XAML text "1", gives false, while two nulls give true.
        /// </summary>
        private static bool ItemsAreEqual(Object o1, Object o2)
        {
            if (o1 is String && o2 is String)
            {
                return (String)o1 == (String)o2;
            }
            if (o1 is Double && o2 is Double)
            {
                return (Double)o1 == (Double)o2;
            }
            if (o1 is int && o2 is int)
            {
                return (int)o1 == (int)o2;
            }
            if (o1 is bool && o2 is bool)
            {
                return (bool)o1 == (bool)o2;
            }
            if (o1 is Enum && o2 is Enum)
            {
                return ((Enum)o1).Equals(o2);
            }
            return o1 == o2;
        }
    }

    [MarkupExtensionReturnType(typeof(IValueConverter))]
    [ValueConversion(typeof(Object), typeof(bool))]
    public class ObjectInequalityExtension : MarkupExtension, IValueConverter
    {
        public Object Parameter { get; set; }

        public ObjectInequalityExtension()
        {
        }

        public ObjectInequalityExtension(Object parameter)
        {
            this.Parameter = parameter;
        }

        public override Object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Negates the equality test under the same type rules, so null against null gives
            // false and int 1 against "1" gives true.
            return parameter == null ? !ItemsAreEqual(value, this.Parameter) : !ItemsAreEqual(value, parameter);
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private static bool ItemsAreEqual(Object o1, Object o2)
        {
            if (o1 is String && o2 is String)
            {
                return (String)o1 == (String)o2;
            }
            if (o1 is Double && o2 is Double)
            {
                return (Double)o1 == (Double)o2;
            }
            if (o1 is int && o2 is int)
            {
                return (int)o1 == (int)o2;
            }
            if (o1 is bool && o2 is bool)
            {
                return (bool)o1 == (bool)o2;
            }
            if (o1 is Enum && o2 is Enum)
            {
                return ((Enum)o1).Equals(o2);
            }
            return o1 == o2;
        }
    }

    [MarkupExtensionReturnType(typeof(IEnumerable<Enum>))]
    public class EnumValuesExtension : MarkupExtension, IEnumerable<Enum>
    {
        public EnumValuesExtension()
        {
        }

        public EnumValuesExtension(Type type)
        {
            this.Type = type;
        }

        public Type Type { get; set; }

        public override Object ProvideValue(IServiceProvider serviceProvider)
        {
            // Enum.GetValues returns an array typed by the enum. Without a Type the result is an
            // empty sequence. A Type that is not an enum makes Enum.GetValues throw
            // ArgumentException.
            return (Type != null) ? Enum.GetValues(Type) : Enumerable.Empty<Enum>();
        }

        /// <summary>
        /// Lets the extension instance itself be enumerated, boxing each value as Enum.
        /// </summary>
        public IEnumerator<Enum> GetEnumerator()
        {
            return (Type != null) ? Enum.GetValues(Type).Cast<Enum>().GetEnumerator() : Enumerable.Empty<Enum>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    [MarkupExtensionReturnType(typeof(IValueConverter))]
    [ValueConversion(typeof(int), typeof(int))]
    public class IntAddExtension : MarkupExtension, IValueConverter
    {
        public int Value { get; set; }

        public IntAddExtension()
        {
        }

        public IntAddExtension(int value)
        {
            this.Value = value;
        }

        public override Object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // The cast needs a boxed int as ConverterParameter, and a string parameter from plain
            // XAML text throws InvalidCastException. Example: a bound 5 with Value 2 gives 7.
            return parameter == null ? System.Convert.ToInt32(value) + Value : System.Convert.ToInt32(value) + (int)parameter;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Subtracts the same offset, so ConvertBack undoes Convert: 7 with Value 2 returns 5.
            return parameter == null ? System.Convert.ToInt32(value) - Value : System.Convert.ToInt32(value) - (int)parameter;
        }
    }

    /// <summary>
    /// Adds the string present in the prefix and the suffix to the value
    /// </summary>
    [MarkupExtensionReturnType(typeof(IValueConverter))]
    [ValueConversion(typeof(String), typeof(String))]
    public class StringAppenderExtension : MarkupExtension, IValueConverter
    {
        public String Prefix { get; set; }

        public String Suffix { get; set; }

        public bool AddSpace { get; set; }

        /// <summary>
        /// Empty defaults keep Convert from reading a null Prefix or Suffix, and spacing is on
        /// unless turned off.
        /// </summary>
        public StringAppenderExtension()
        {
            Prefix = "";
            Suffix = "";
            AddSpace = true;
        }

        public override Object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            String realPrefix = Prefix;
            String realSuffix = Suffix;
            // A space is added only next to a non-empty part. Prefix "Total" and Suffix "kg" wrap
            // the value text as "Total ", the text, then " kg". An empty Suffix adds nothing after
            // the text, not even a space.
            if (AddSpace)
            {
                if (Prefix.Length > 0)
                {
                    realPrefix = Prefix + " ";
                }

                if (Suffix.Length > 0)
                {
                    realSuffix = " " + Suffix;
                }
            }

            return realPrefix + MiscUtils.TryToString(value) + realSuffix;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// It limits the data within the range for the current property
    /// </summary>
    [MarkupExtensionReturnType(typeof(IValueConverter))]
    [ValueConversion(typeof(double), typeof(double))]
    public class RangeLimiterExtension : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Clamping bounds, infinite by default so an unset side does not limit the value.
        /// </summary>
        public double Min { get; set; }
        public double Max { get; set; }
        /// <summary>
        /// When set, Range is parsed on every Convert and overwrites Min and Max.
        /// </summary>
        public String Range { get; set; }

        public RangeLimiterExtension()
        {
            Min = double.NegativeInfinity;
            Max = double.PositiveInfinity;
        }

        public RangeLimiterExtension(String range)
            : this()
        {
            this.Range = range;
        }

        public override Object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (Range != null)
            {
                // Range has the form "min-max", e.g. "0-100" or "-5-5": the separator is the first
                // '-' after the first character, so a minus sign on either bound stays.
                String range = Range.Trim();
                int separator = range.IndexOf('-', 1);
                // Bounds are parsed with the current culture. A Range with no '-' after its first
                // character gives separator -1, and Substring then throws.
                Min = double.Parse(range.Substring(0, separator).Trim());
                Max = double.Parse(range.Substring(separator + 1).Trim());
            }

            // Unboxing needs the bound value to be a double, so an int source throws
            // InvalidCastException. Example with "0-100": 150 becomes max(150, 0) = 150, then
            // min(150, 100) = 100, and -3 becomes 0. If Min exceeds Max, any ordinary number ends
            // as Max.
            value = Math.Max((double)value, Min);
            value = Math.Min((double)value, Max);

            return value;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class SafeStaticResourceExtension : StaticResourceExtension
    {
        public SafeStaticResourceExtension(Object resourceKey)
            : base(resourceKey)
        {
        }

        /// <summary>
        /// Any exception from the normal lookup, such as a missing key, is swallowed. The extension
        /// then yields null instead of failing the XAML load.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {            
            Object value = null;
            try
            {
                value = base.ProvideValue(serviceProvider);
            }
            catch
            {
            }
            return value;
        }
    }
}
