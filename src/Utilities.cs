using System;

namespace LantaRex
{
    public static class Utilities
    {
        //
        // Convert special types
        //

        /// <summary>
        /// Convert string to Int32.
        /// On error, return specified default.
        /// </summary>
        public static Int32 ConvertToInt(String aValue, Int32 aDefault)
        {
            // Convert.ToInt32 returns 0 for a null string, so null gives 0 rather than aDefault.
            // Input such as "abc" or "99999999999" gives aDefault.
            Int32 retVal;
            try
            {
                retVal = Convert.ToInt32(aValue);
            }
            catch (Exception)
            {
                retVal = aDefault;
            }
            return retVal;
        }
    }
}
