// Stand-in for the platform library Braroro.Elvovia.TC.Libs.Abstractions: replaces its clock, extensions,
// logging, timer options, persistence and config section attribute.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Braroro.Elvovia.TC.Libs.Abstractions
{
    public static class Clock
    {
        /// <summary>
        /// The current local time.
        /// </summary>
        public static DateTime Now => DateTime.Now;
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.Extensions
{
    public static class Extensions
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items) => items == null || !items.Any();

        public static void AddOrUpdate<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            dictionary[key] = value;
        }

        /// <summary>
        /// Seconds since 1970-01-01 UTC.
        /// </summary>
        public static long ToUnixTime(this DateTime dateTime) => new DateTimeOffset(dateTime.ToUniversalTime()).ToUnixTimeSeconds();
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.Logging
{
    /// <summary>
    /// Writes one console line per entry, with the time and the level.
    /// </summary>
    public static class Logger
    {
        public static void Debug(string message) => Write("DEBUG", message);
        public static void Info(string message) => Write("INFO", message);
        public static void Warn(string message) => Write("WARN", message);
        public static void Error(string message) => Write("ERROR", message);

        private static void Write(string level, string message)
        {
            Console.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {message}");
        }
    }

    public static class LogHelper
    {
        public static string ToStringLog(object value) => JsonConvert.SerializeObject(value);
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.Util
{
    /// <summary>
    /// The schedule of a task's timer: the first tick after Delay, then one every Period.
    /// </summary>
    public class TimerOptions
    {
        public TimeSpan Delay { get; set; }
        public TimeSpan Period { get; set; }
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.DataPersistence
{
    /// <summary>
    /// A local store of entities.
    /// </summary>
    public interface IRepository<T>
    {
        IEnumerable<T> GetAll();
        bool Delete(T entity);
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.Config
{
    /// <summary>
    /// Names the settings section a config class is bound from.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ConfigSectionAttribute : Attribute
    {
        public ConfigSectionAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
