/*
 * Publish-subscribe stream for game events: Publish sends each event to a subject keyed by its
 * runtime type and then to one subject that carries all events. Subjects are created lazily on
 * either side, so subscribing before the first publish works, while events published before a
 * subscription are not replayed.
 */
using System;
using System.Collections.Generic;
using UniRx;


public interface IGameStreamEvent
{
    
}

public class GameStream
{
    private Subject<IGameStreamEvent> subject;
    private Dictionary<Type, Subject<IGameStreamEvent>> subjects;

    public GameStream()
    {
        subject = new Subject<IGameStreamEvent>();
        subjects = new Dictionary<Type, Subject<IGameStreamEvent>>();
    }

    public System.IObservable<IGameStreamEvent> AllEvents()
    {
        return subject.AsObservable();
    }

    public System.IObservable<T> EventsOfType<T>()
    {
        Subject<IGameStreamEvent> subject;
        // Lookup is by exact type, so subscribing with an interface or base type receives only
        // events whose runtime type is exactly that type.
        if (!subjects.TryGetValue(typeof(T), out subject)) {
            subject = new Subject<IGameStreamEvent>();
            subjects.Add(typeof(T), subject);
        }
        return subject.AsObservable().Cast<IGameStreamEvent, T>();
    }

    public void Publish(IGameStreamEvent e)
    {
        Subject<IGameStreamEvent> subject;
        if (!subjects.TryGetValue(e.GetType(), out subject)) {
            subject = new Subject<IGameStreamEvent>();
            subjects.Add(e.GetType(), subject);
        }
        subject.OnNext(e);
        this.subject.OnNext(e);
    }

    public void Dispose()
    {
        // Only the all-events subject is completed and disposed here; the per-type subjects are
        // left as they are.
        subject.OnCompleted();
        subject.Dispose();
    }
}
