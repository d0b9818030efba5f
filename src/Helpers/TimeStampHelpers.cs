/*
 * Formats a DateTime as an 18-digit string, year down to ten-thousandths of a second, whose text
 * order matches time order.
 */
using System;

namespace ca.PriveRen.BraleRix.Website.Helpers
{
    public class TimeStampHelpers
    {
        public static String GetTimestamp(DateTime value){
            return value.ToString("yyyyMMddHHmmssffff");
        }
    }
}
