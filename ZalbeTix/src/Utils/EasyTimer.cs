/*
 * Runs an action repeatedly, or once after a delay, on a System.Timers.Timer, whose Elapsed
 * handler runs on a thread-pool thread. Disposing the returned object stops the timer.
 */
using System;
using System.Timers;

namespace ZalbeTix.Utils
{
    class EasyTimer
    {
        public static IDisposable SetInterval(Action method, int delayInMilliseconds)
        {
            System.Timers.Timer timer = new System.Timers.Timer(delayInMilliseconds);
            timer.Elapsed += (source, e) => method();
            timer.Enabled = true;
            timer.Start();

            return timer;
        }

        public static IDisposable SetTimeout(Action method, int delayInMilliseconds)
        {
            System.Timers.Timer timer = new System.Timers.Timer(delayInMilliseconds);
            timer.Elapsed += (source, e) => method();
            // AutoReset false makes the timer fire once, while SetInterval keeps the default and
            // repeats.
            timer.AutoReset = false;
            timer.Enabled = true;
            timer.Start();

            return timer;
        }
    }
}
