using System;
using System.Globalization;

namespace Bralerio.Shared
{
    public static class DateLibrary
    {
        /// <summary>
        /// A date text that SQL Server reads whatever its language setting, e.g. 05-Jan-2024.
        /// </summary>
        public static string ConvertDateToInternational(DateTime date)
        {
            return date.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture);
        }
    }
}
