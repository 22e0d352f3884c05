// Stand-in for UniRx: the main-thread schedulers and the frame pump, on the engine loop's virtual time.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx
{
    public partial interface IScheduler
    {
        DateTimeOffset Now { get; }
        IDisposable Schedule(Action action);
        IDisposable Schedule(TimeSpan dueTime, Action action);
    }

    public static partial class Scheduler
    {
        private static IScheduler mainThread, ignoreTimeScale;

        public static IScheduler MainThread => mainThread ??= new FrameScheduler(false);
        public static IScheduler MainThreadIgnoreTimeScale => ignoreTimeScale ??= new FrameScheduler(true);
    }

    // Runs actions when the clock (Time.time, or Time.unscaledTime) reaches their due time; pumped each frame.
    internal sealed class FrameScheduler : IScheduler
    {
        private static readonly DateTimeOffset Epoch = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);

        private sealed class Item : IDisposable
        {
            public double Due;
            public long Seq;
            public Action Action;
            public void Dispose() { Action = null; }
        }

        private readonly bool unscaled;
        private readonly List<Item> queue = new List<Item>();
        private long seq;

        public FrameScheduler(bool unscaled)
        {
            this.unscaled = unscaled;
            FramePump.Init();
        }

        public double Clock => unscaled ? Time.unscaledTime : Time.time;
        /// <summary>
        /// Now counts from a fixed epoch on the game clock, so it stops while the game is paused.
        /// In UniRx, MainThread.Now returns the wall-clock Scheduler.Now.
        /// </summary>
        public DateTimeOffset Now => Epoch.AddSeconds(Clock);

        public IDisposable Schedule(Action action) => ScheduleAt(Clock, action);
        public IDisposable Schedule(TimeSpan dueTime, Action action) => ScheduleAt(Clock + Math.Max(0, dueTime.TotalSeconds), action);

        public IDisposable ScheduleAt(double due, Action action)
        {
            var item = new Item { Due = due, Seq = seq++, Action = action };
            queue.Add(item);
            return item;
        }

        public void Pump()
        {
            double now = Clock + 1e-5;
            while (true)
            {
                Item next = null;
                foreach (var it in queue)
                    if (it.Action != null && it.Due <= now && (next == null || it.Due < next.Due || (it.Due == next.Due && it.Seq < next.Seq))) next = it;
                if (next == null) break;
                queue.Remove(next);
                var action = next.Action;
                next.Action = null;
                try { action(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            queue.RemoveAll(it => it.Action == null);
        }
    }

    // Hooks the engine loop once: schedulers then EveryUpdate after time advanced, ThrottleFrame after LateUpdate.
    // A throwing callback is logged and the loop goes on, as a Unity coroutine does.
    internal static class FramePump
    {
        public static readonly List<Action> Tick = new List<Action>();
        public static readonly List<Action> EndOfFrame = new List<Action>();

        static FramePump()
        {
            EngineLoop.TimeAdvanced += () =>
            {
                (Scheduler.MainThread as FrameScheduler).Pump();
                (Scheduler.MainThreadIgnoreTimeScale as FrameScheduler).Pump();
                Run(Tick);
            };
            EngineLoop.AfterLateUpdate += () => Run(EndOfFrame);
        }

        public static void Init() { }

        private static void Run(List<Action> list)
        {
            foreach (var action in list.ToArray())
            {
                if (!list.Contains(action)) continue;
                try { action(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
