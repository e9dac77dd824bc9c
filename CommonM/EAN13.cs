/*
 * Computes the EAN-13 check digit for a 12-digit code and appends it to make the full 13-digit
 * code.
 */
using System;

namespace CommonM
{
    public static class EAN13
    {
        public static int Checksum(string data)
        {
            if (data == null || data.Length != 12)
                throw new ArgumentException("Code length should be 12, i.e. excluding the checksum digit");

            Int32 sum = 0;
            for (int i = 0; i < 12; i++)
            {
                int digit;
                if (!int.TryParse(data[i].ToString(), out digit))
                    throw new ArgumentException("Invalid character encountered in specified code.");

                sum += ((i % 2) == 0) ? digit : (3 * digit);
            }
            // Even positions weigh 1 and odd positions weigh 3, so 400638133393 sums to 89, giving
            // (10 - 9) % 10 = 1; the outer % 10 turns 10 into 0.
            return ((10 - (sum % 10)) % 10);
        }

        public static string GetEAN13(string data)
        {
            return String.Format("{0}{1}", data, Checksum(data));
        }
    }
}
