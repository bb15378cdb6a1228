/*
 * Accumulates Stopwatch time across BeginProfiler and EndProfiler pairs, so time between pairs is
 * excluded. Every 20th EndProfiler averages the total, for example 50 ms / 20 = 2.5 ms, and then
 * resets.
 */
using System.Diagnostics;

namespace ShadowMap.ZenroDor
{
    static class VProfiler
    {
        static Stopwatch stopwatch = new Stopwatch();
        static int updates = 0;
        static int updatesPerAverage = 20;

        public static void BeginProfiler()
        {
            stopwatch.Start();
        }

        public static void EndProfiler()
        {
            stopwatch.Stop();
            updates++;
            
            if (updates == updatesPerAverage)
            {
                float result = (float)stopwatch.ElapsedMilliseconds / updates;

                updates = 0;
                stopwatch.Reset();
            }
        }

    }
}
