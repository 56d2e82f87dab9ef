/*
 * Converts numbers between Celsius, Fahrenheit and Kelvin using unit texts. GetType turns a unit
 * text into a unit kind. Get then converts every value by way of Celsius.
 */
namespace BatteryStudio
{
    /// <summary>
    /// 温度单位换算
    /// </summary>
    public static class Temperature
    {
        public enum TmprType
        {
            NonTmpr,
            Celsius,
            Fahrenheit,
            Kelvin
        }

        public static TmprType GetType(string unit)
        {
            // Matching is exact and case-sensitive: only the five listed texts are recognised, so
            // texts such as "°c" or " K" count as non-temperature.
            switch (unit)
            {
                case "℃":
                case "°C":
                    return TmprType.Celsius;
                case "℉":
                case "°F":
                    return TmprType.Fahrenheit;
                case "K":
                    return TmprType.Kelvin;
                default:
                    return TmprType.NonTmpr;
            }
        }

        /// <summary>
        /// 将unit单位的数值换算为para所指的温度单位；任一方不是温度时原值返回
        /// </summary>
        public static decimal Get(string unit, decimal value, string para)
        {
            TmprType from = GetType(unit);
            TmprType to = GetType(para);
            if (from == TmprType.NonTmpr || to == TmprType.NonTmpr)
                return value;
            // Every value is first brought to Celsius and then to the target unit. For example,
            // 212 °F to K gives (212 - 32) * 5 / 9 = 100, then 100 + 273.15 = 373.15.
            decimal celsius = from == TmprType.Fahrenheit ? (value - 32) * 5 / 9 : from == TmprType.Kelvin ? value - 273.15M : value;
            return to == TmprType.Fahrenheit ? celsius * 9 / 5 + 32 : to == TmprType.Kelvin ? celsius + 273.15M : celsius;
        }
    }
}
