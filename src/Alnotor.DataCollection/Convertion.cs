using System;

namespace Alnotor.DataCollection
{
    public static class Convertion
    {
        /// <summary>
        /// Приводит значение к типу свойства: перечисление - по имени, число и bool - из текста или decimal.
        /// Значение, которое нельзя привести, вызывает исключение.
        /// </summary>
        public static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;
            if (type.IsEnum)
                return Enum.Parse(type, value.ToString());
            // ChangeType reads text with the current culture, so whether "0.5" parses as a float
            // depends on its decimal separator.
            return System.Convert.ChangeType(value, type);
        }

        public static decimal ToDecimal(object value)
        {
            return System.Convert.ToDecimal(value);
        }
    }
}
