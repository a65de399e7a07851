namespace Nordetra.ServiceModel
{
    public static class StringExtensions
    {
        /// <summary>
        /// Trims the text; null stays null.
        /// </summary>
        public static string SafeTrim(this string value)
        {
            return value == null ? null : value.Trim();
        }
    }
}
