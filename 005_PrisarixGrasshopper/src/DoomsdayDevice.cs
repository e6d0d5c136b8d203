/*
 * Holds a fixed cutoff moment that TimeOver compares with the local clock, plus a private hash
 * over a string.
 */
using System;

namespace Prisarix.Grasshopper
{
    public static class DoomsdayDevice
    {
        private static DateTime Doomsday = new DateTime(2027, 01, 01, 12, 00, 00);
        private static int Code = 236487329;
        public static bool TimeOver()
        {
            // From the Doomsday date on, GH_BeautifulComponent raises the outdated-version error.
            return DateTime.Now >= Doomsday;
        }

        public static bool IsValid()
        {
            return true;
        }

        /// <summary>
        /// Runs two "hash times 33, xor character" accumulators that start at 5381: hash1 takes the
        /// even-index characters and hash2 the odd ones, and both stop at the end of the string or
        /// at a NUL character.
        /// </summary>
        private static int GetHashCode(string str)
        {
            int signature;
            int hash1 = 5381;
            int hash2 = hash1;

            for (int index = 0; index < str.Length && str[index] != '\0'; index += 2)
            {
                hash1 = ((hash1 << 5) + hash1) ^ str[index];
                if (index == str.Length - 1 || str[index + 1] == '\0')
                    break;
                hash2 = ((hash2 << 5) + hash2) ^ str[index + 1];
            }

            // The two accumulators combine as hash1 + hash2 * 0x5d588b65, which wraps on overflow
            // in C#'s default unchecked context.
            signature = hash1 + (hash2 * 0x5d588b65);
            return signature;
        }
    }
}
