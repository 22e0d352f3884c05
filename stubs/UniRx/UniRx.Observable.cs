// Stand-in for UniRx: the Observable factories and operators the game uses.
using System;
using System.Collections.Generic;

namespace UniRx
{
    // One operator subscription: forwards to Down, ends once, disposes upstream (and extras) on end or Dispose.
    internal sealed class Pipe<TIn, TOut> : IObserver<TIn>, IDisposable
    {
        public readonly IObserver<TOut> Down;
        public Action<TIn> Next;
        public Action Completed;
        private readonly CompositeDisposable bag = new CompositeDisposable();

        public Pipe(IObserver<TOut> down) { Down = down; }

        public bool IsStopped { get; private set; }
        public void Add(IDisposable d) => bag.Add(d);
        public void OnNext(TIn value) { if (!IsStopped) Next(value); }
        public void OnCompleted() { if (IsStopped) return; if (Completed != null) Completed(); else Complete(); }

        public void OnError(Exception error)
        {
            if (IsStopped) return;
            IsStopped = true;
            try { Down.OnError(error); } finally { bag.Dispose(); }
        }

        public void Complete()
        {
            if (IsStopped) return;
            IsStopped = true;
            try { Down.OnCompleted(); } finally { bag.Dispose(); }
        }

        public void Dispose()
        {
            IsStopped = true;
            bag.Dispose();
        }
    }

    public static partial class Observable
    {
        private static IObservable<TOut> Op<TIn, TOut>(IObservable<TIn> source, Action<Pipe<TIn, TOut>> setup)
        {
            return new AnonymousObservable<TOut>(o =>
            {
                var p = new Pipe<TIn, TOut>(o);
                setup(p);
                if (!p.IsStopped) p.Add(source.Subscribe(p));
                return p;
            });
        }

        internal static IObservable<T> Empty<T>() => new AnonymousObservable<T>(o => { o.OnCompleted(); return Disposable.Empty; });

        // An exception from a predicate or selector goes to OnError and ends the subscription (as UniRx).
        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) => Op<T, T>(source, p => p.Next = x =>
        {
            bool pass;
            try { pass = predicate(x); } catch (Exception e) { p.OnError(e); return; }
            if (pass) p.Down.OnNext(x);
        });

        public static IObservable<TResult> Select<T, TResult>(this IObservable<T> source, Func<T, TResult> selector) => Op<T, TResult>(source, p => p.Next = x =>
        {
            TResult r;
            try { r = selector(x); } catch (Exception e) { p.OnError(e); return; }
            p.Down.OnNext(r);
        });

        public static IObservable<TResult> Cast<TSource, TResult>(this IObservable<TSource> source) => source.Select(x => (TResult)(object)x);
        public static IObservable<Unit> AsUnitObservable<T>(this IObservable<T> source) => Op<T, Unit>(source, p => p.Next = _ => p.Down.OnNext(Unit.Default));
        public static IObservable<T> AsObservable<T>(this IObservable<T> source) => Op<T, T>(source, p => p.Next = p.Down.OnNext);

        public static IObservable<T> StartWith<T>(this IObservable<T> source, T value) => Op<T, T>(source, p =>
        {
            p.Next = p.Down.OnNext;
            p.Down.OnNext(value);
        });

        public static IObservable<T> Take<T>(this IObservable<T> source, int count)
        {
            if (count <= 0) return Empty<T>();
            return Op<T, T>(source, p =>
            {
                int rest = count;
                p.Next = x =>
                {
                    if (rest <= 0) return;
                    rest--;
                    p.Down.OnNext(x);
                    if (rest == 0) p.Complete();
                };
            });
        }

        public static IObservable<T> Take<T>(this IObservable<T> source, TimeSpan duration) => source.Take(duration, Scheduler.MainThread);

        public static IObservable<T> Take<T>(this IObservable<T> source, TimeSpan duration, IScheduler scheduler) => Op<T, T>(source, p =>
        {
            p.Next = p.Down.OnNext;
            p.Add(scheduler.Schedule(duration, p.Complete));
        });

        public static IObservable<T> TakeWhile<T>(this IObservable<T> source, Func<T, bool> predicate) => Op<T, T>(source, p => p.Next = x =>
        {
            bool pass;
            try { pass = predicate(x); } catch (Exception e) { p.OnError(e); return; }
            if (pass) p.Down.OnNext(x); else p.Complete();
        });

        public static IObservable<T> TakeUntil<T, TOther>(this IObservable<T> source, IObservable<TOther> other) => Op<T, T>(source, p =>
        {
            p.Next = p.Down.OnNext;
            p.Add(other.Subscribe(new AnonymousObserver<TOther>(_ => p.Complete(), p.OnError, () => { })));
        });

        public static IObservable<T> Merge<T>(this IObservable<T> first, params IObservable<T>[] seconds)
        {
            var all = new IObservable<T>[seconds.Length + 1];
            all[0] = first;
            seconds.CopyTo(all, 1);
            return Merge(all);
        }

        public static IObservable<T> Merge<T>(params IObservable<T>[] sources)
        {
            return new AnonymousObservable<T>(o =>
            {
                var p = new Pipe<T, T>(o);
                int left = sources.Length;
                p.Next = o.OnNext;
                p.Completed = () => { if (--left == 0) p.Complete(); };
                if (left == 0) p.Complete();
                foreach (var s in sources)
                {
                    if (p.IsStopped) break;
                    p.Add(s.Subscribe(p));
                }
                return p;
            });
        }

        // The latest value once no new one came for frameCount frames, at the end of the frame (after LateUpdate).
        public static IObservable<T> ThrottleFrame<T>(this IObservable<T> source, int frameCount) => Op<T, T>(source, p =>
        {
            T latest = default;
            bool pending = false;
            int wait = 0;
            Action flush = null;
            flush = () =>
            {
                if (!pending || --wait > 0) return;
                pending = false;
                FramePump.EndOfFrame.Remove(flush);
                p.Down.OnNext(latest);
            };
            p.Next = x =>
            {
                latest = x;
                wait = frameCount;
                if (pending) return;
                pending = true;
                FramePump.EndOfFrame.Add(flush);
            };
            p.Completed = () =>
            {
                FramePump.EndOfFrame.Remove(flush);
                if (pending) { pending = false; p.Down.OnNext(latest); }
                p.Complete();
            };
            p.Add(Disposable.Create(() => FramePump.EndOfFrame.Remove(flush)));
        });

        public static IObservable<T> ToObservable<T>(this IEnumerable<T> source)
        {
            return new AnonymousObservable<T>(o =>
            {
                var p = new Pipe<T, T>(o);
                // An exception thrown by the sequence's enumerator goes straight to the subscriber
                // here, while UniRx catches it and sends it to OnError.
                foreach (var x in source)
                {
                    if (p.IsStopped) return p;
                    o.OnNext(x);
                }
                p.Complete();
                return p;
            });
        }

        public static IObservable<long> Timer(TimeSpan dueTime) => Timer(dueTime, Scheduler.MainThread);

        public static IObservable<long> Timer(TimeSpan dueTime, IScheduler scheduler)
        {
            return new AnonymousObservable<long>(o => scheduler.Schedule(dueTime, () =>
            {
                o.OnNext(0);
                o.OnCompleted();
            }));
        }

        public static IObservable<long> Interval(TimeSpan period) => Interval(period, Scheduler.MainThread);

        // Ticks at exact multiples of period on the scheduler's clock; a throwing subscriber stops it (logged).
        public static IObservable<long> Interval(TimeSpan period, IScheduler scheduler)
        {
            return new AnonymousObservable<long>(o =>
            {
                // Only a FrameScheduler works here, and any other scheduler throws
                // InvalidCastException, while UniRx's Interval accepts any IScheduler.
                var clock = (FrameScheduler)scheduler;
                double step = Math.Max(period.TotalSeconds, 1e-3), due = clock.Clock;
                long n = 0;
                bool disposed = false;
                IDisposable current = null;
                Action tick = null;
                tick = () =>
                {
                    o.OnNext(n++);
                    if (!disposed) current = clock.ScheduleAt(due += step, tick);
                };
                current = clock.ScheduleAt(due += step, tick);
                return Disposable.Create(() => { disposed = true; current.Dispose(); });
            });
        }

        // Each frame after time advanced, before Update; the value counts the frames since subscribing.
        public static IObservable<long> EveryUpdate()
        {
            // UniRx drives EveryUpdate from a coroutine, which Unity resumes after Update, while
            // this version ticks before Update.
            return new AnonymousObservable<long>(o =>
            {
                long n = 0;
                Action tick = null;
                tick = () =>
                {
                    try { o.OnNext(n++); }
                    catch { FramePump.Tick.Remove(tick); throw; }
                };
                FramePump.Tick.Add(tick);
                return Disposable.Create(() => FramePump.Tick.Remove(tick));
            });
        }
    }
}
