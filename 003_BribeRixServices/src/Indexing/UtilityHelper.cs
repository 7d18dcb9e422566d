/*
 * Converts byte counts to megabytes, and each call is logged through InvocationLogger.
 */
using Autofac.Extras.DynamicProxy;
using BribeRix.Services.Interceptors;
using System;

namespace BribeRix.Services.Indexing
{
    [Intercept(typeof(InvocationLogger))]
    public class UtilityHelper
    {
        public double ConvertBytesToMB(long value)
        {
            // Divides by 1024*1024 and rounds to two places, so 1572864 becomes 1.5.
            return Math.Round((double)value / 1048576, 2);
        }
    }
}
