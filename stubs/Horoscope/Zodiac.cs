// Stand-in for the Horoscope package's Zodiac: the Western sun sign of a date of birth.
using System;

namespace Horoscope
{
    public static class Zodiac
    {
        // The first day (month, day) of each sign, in calendar order from January.
        private static readonly (int Month, int Day, string Name)[] SignStarts =
        {
            (1, 20, "Aquarius"),
            (2, 19, "Pisces"),
            (3, 21, "Aries"),
            (4, 20, "Taurus"),
            (5, 21, "Gemini"),
            (6, 21, "Cancer"),
            (7, 23, "Leo"),
            (8, 23, "Virgo"),
            (9, 23, "Libra"),
            (10, 23, "Scorpio"),
            (11, 22, "Sagittarius"),
            (12, 22, "Capricorn"),
        };

        public static ZodiacSign GetZodiacSignForDate(DateTime date)
        {
            // Capricorn runs over the new year, so a date before Aquarius' start is still Capricorn.
            var name = "Capricorn";
            foreach (var start in SignStarts)
            {
                if (date.Month > start.Month || (date.Month == start.Month && date.Day >= start.Day))
                    name = start.Name;
            }
            return new ZodiacSign(name);
        }
    }

    public class ZodiacSign
    {
        public ZodiacSign(string zodiacName)
        {
            ZodiacName = zodiacName;
        }

        public string ZodiacName { get; }
    }
}
