/*
 * Converts a DateTime to the whole seconds elapsed since the Unix epoch in UTC, dropping fractions
 * and narrowing the result to int.
 */
using System;

namespace IxroLix
{
    public static class DateTimeExtension
    {
        private static readonly DateTime _origin = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static int ToUnixTimestamp(this DateTime dateTime)
        {
            return (int)(dateTime - _origin).TotalSeconds;
        }
    }
}
