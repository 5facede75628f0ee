/*
 * Contract for a timer that raises TimeReached with a time once started.
 */
using System;

namespace HIPAABase
{
    public delegate void TimeReachedEventHandler(DateTime time);

    public interface IMidnightTimer
    {
        event TimeReachedEventHandler TimeReached;
        void Start();
    }
}
