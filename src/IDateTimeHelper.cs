/*
 * Abstracts reading the current time behind GetNow so the clock source can be swapped.
 */
using System;

namespace CommonUtilities
{
    public interface IDateTimeHelper
    {
        DateTime GetNow();
    }
}
