/*
 * Times one named run at a time through a single shared static instance: Start creates it and
 * starts its stopwatch, Mark adds labelled timestamps, and Stop prints the total seconds and every
 * mark to the console. Start must come before Stop, because Stop reads the instance without
 * checking for null. Calling Start again replaces the earlier run and its marks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ZennoLix.Sign.Utility
{
    public class Benchmark
    {
        private static Benchmark obj;
        private Stopwatch _watch;
        string _name;
        private List<MarkInfo> _markedTime;

        public static void Start(string name)
        {
            obj = new Benchmark(name);
        }

        public static void Stop()
        {
            obj._watch.Stop();
            Console.WriteLine("======================================");
            Console.WriteLine("{0}@@{1}",obj._name, obj._watch.Elapsed.TotalSeconds);
            foreach (MarkInfo info in obj._markedTime)
            {
                // Each mark prints its wall-clock time of day, not the time since Start, so gaps
                // between marks are found by subtraction.
                Console.WriteLine("{0}@@{1}", info._info, info._time.ToString("hh.mm.ss.ffffff"));
            }
            Console.WriteLine("======================================");

        }

        private Benchmark(string name)
        {
            _name = name;
            _watch = new Stopwatch();
            _markedTime = new List<MarkInfo>();
            _watch.Start();            
        }

        public static void Mark(string data)
        {
            // A Mark made before any Start is dropped.
            if (obj != null)
            {
                obj._markedTime.Add(new MarkInfo(data));    
            }
        }
        class MarkInfo
        {
            public DateTime _time;
            public string _info;

            public MarkInfo(string info)
            {
                _time = DateTime.Now;
                _info = info;
            }
        }

    }
}
