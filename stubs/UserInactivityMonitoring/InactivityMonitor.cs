// Stand-in for the UserInactivityMonitoring library, written from this program's callers: a monitor that
// raises Elapsed once the user has given no keyboard or mouse input for Interval milliseconds (counted from
// the later of the last system input, Reset() and Enabled = true), and again every Interval while the user stays idle.
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;

namespace UserInactivityMonitoring
{
    public enum MonitorType
    {
        /// <summary>Raises Elapsed on a thread-pool timer thread.</summary>
        IndividualThread,
        /// <summary>Raises Elapsed on a thread-pool timer thread; callers marshal to their dispatcher.</summary>
        DeactivationDetector
    }

    public interface IInactivityMonitor : IDisposable
    {
        event ElapsedEventHandler Elapsed;

        /// <summary>Inactivity time in milliseconds after which Elapsed is raised.</summary>
        double Interval { get; set; }

        bool Enabled { get; set; }

        /// <summary>Starts the inactivity count again from now.</summary>
        void Reset();
    }

    public static class MonitorCreator
    {
        public static IInactivityMonitor CreateInstance(MonitorType type)
        {
            return new InactivityMonitor(type);
        }
    }

    internal sealed class InactivityMonitor : IInactivityMonitor
    {
        private const double PollMilliseconds = 100;

        private readonly System.Timers.Timer _poll = new System.Timers.Timer(PollMilliseconds) { AutoReset = true };
        private readonly object _tickLock = new object();
        private long _activityTicks = DateTime.UtcNow.Ticks;
        private long _lastFiredTicks;
        private uint _seenInputTime;
        private bool _enabled;

        public InactivityMonitor(MonitorType type)
        {
            Type = type;
            Interval = 1000;
            _poll.Elapsed += Poll_Elapsed;
        }

        public event ElapsedEventHandler Elapsed;

        public MonitorType Type { get; private set; }

        public double Interval { get; set; }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (value && !_enabled)
                    Reset();
                _enabled = value;
                _poll.Enabled = value;
            }
        }

        public void Reset()
        {
            Interlocked.Exchange(ref _activityTicks, DateTime.UtcNow.Ticks);
        }

        public void Dispose()
        {
            _enabled = false;
            _poll.Dispose();
        }

        private void Poll_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!Monitor.TryEnter(_tickLock))
                return; // the previous Elapsed handler is still running
            try
            {
                long now = DateTime.UtcNow.Ticks;
                uint inputTime, idleMs;
                if (LastInput(out inputTime, out idleMs) && inputTime != _seenInputTime)
                {
                    // new keyboard/mouse input since the last look: it counts as activity
                    _seenInputTime = inputTime;
                    long inputTicks = now - idleMs * TimeSpan.TicksPerMillisecond;
                    if (inputTicks > Interlocked.Read(ref _activityTicks))
                        Interlocked.Exchange(ref _activityTicks, inputTicks);
                }
                long last = Interlocked.Read(ref _activityTicks);
                if (!_enabled || (now - Math.Max(last, _lastFiredTicks)) / TimeSpan.TicksPerMillisecond < Interval)
                    return;
                _lastFiredTicks = now;
                Elapsed?.Invoke(this, e);
            }
            finally
            {
                Monitor.Exit(_tickLock);
            }
        }

        #region Last system input (Windows)
        [StructLayout(LayoutKind.Sequential)]
        private struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;
        }

        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        private static bool s_noLastInput;

        /// <summary>Tick count of the last keyboard/mouse input in the session and the time since; false where the system cannot tell.</summary>
        private static bool LastInput(out uint inputTime, out uint idleMs)
        {
            inputTime = idleMs = 0;
            if (s_noLastInput)
                return false;
            try
            {
                LASTINPUTINFO info = new LASTINPUTINFO { cbSize = (uint)Marshal.SizeOf(typeof(LASTINPUTINFO)) };
                if (!GetLastInputInfo(ref info))
                    return false;
                inputTime = info.dwTime;
                idleMs = unchecked((uint)Environment.TickCount - info.dwTime);
                return true;
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                s_noLastInput = true;
                return false;
            }
        }
        #endregion
    }
}
