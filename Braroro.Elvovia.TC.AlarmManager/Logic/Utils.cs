/*
 * String helpers that decide whether two alarms are the same, comparing codes on their first 50
 * characters and descriptions on their first 255.
 */
using Braroro.Elvovia.TC.Libs.DataModels;

namespace Braroro.Elvovia.TC.AlarmManager.Logic
{
    public static class Utils
    {
        public static string Truncate(string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            return value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }

        /// <summary>
        /// Two codes that differ only after character 50 count as the same alarm.
        /// </summary>
        public static bool IsSameAlarm(Alarm alarm, Alarm alarm1)
        {
            return Truncate(alarm.Code, 50) == Truncate(alarm1.Code, 50) && Truncate(alarm.Description, 255) == Truncate(alarm1.Description, 255);
        }
    }
}
