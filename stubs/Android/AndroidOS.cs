// Stand-in for Android.OS: the build version, bundles and the main thread's looper.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public enum BuildVersionCodes
    {
        M = 23,
        N = 24,
        NMr1 = 25,
        O = 26,
        OMr1 = 27,
        P = 28,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// The device's API level; settable here so that older paths can run.
            /// </summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.P;
        }
    }

    /// <summary>
    /// Named by the Android head only in a using alias.
    /// </summary>
    public static class Environment
    {
    }

    /// <summary>
    /// The main thread: one thread that runs posted work in order. Work posted from it, and the
    /// continuations of its awaits, run on it too.
    /// </summary>
    public class Looper : Java.Lang.Object
    {
        private static Looper ms_lMain;
        private readonly BlockingCollection<Action> m_bcWork = new BlockingCollection<Action>();
        private readonly Thread m_thThread;

        public static Looper MainLooper
        {
            get
            {
                lock (typeof(Looper))
                {
                    return ms_lMain = ms_lMain ?? new Looper();
                }
            }
        }

        private Looper()
        {
            m_thThread = new Thread(Loop) { IsBackground = true, Name = "main" };
            m_thThread.Start();
        }

        public bool IsCurrentThread => Thread.CurrentThread == m_thThread;

        public void Post(Action aWork)
        {
            m_bcWork.Add(aWork);
        }

        /// <summary>
        /// Runs the work on the main thread and waits for it; an exception comes back to the caller.
        /// </summary>
        public T Run<T>(Func<T> fnWork)
        {
            if (IsCurrentThread)
                return fnWork();

            T tResult = default(T);
            Exception exError = null;
            using (ManualResetEventSlim mreDone = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { tResult = fnWork(); }
                    catch (Exception ex) { exError = ex; }
                    mreDone.Set();
                });
                mreDone.Wait();
            }
            if (exError != null)
                throw new AggregateException(exError);
            return tResult;
        }

        private void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainContext(this));
            foreach (Action aWork in m_bcWork.GetConsumingEnumerable())
            {
                try
                {
                    aWork();
                }
                catch (Exception ex)
                {
                    // Android would end the app here; the stand-in reports it and goes on.
                    Console.Error.WriteLine("FATAL EXCEPTION: main\n" + ex);
                }
            }
        }

        private class MainContext : SynchronizationContext
        {
            private readonly Looper m_lLooper;

            public MainContext(Looper lLooper)
            {
                m_lLooper = lLooper;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                m_lLooper.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                m_lLooper.Run(() => { d(state); return 0; });
            }
        }
    }
}
