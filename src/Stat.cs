/*
 * Generic observable stat that holds a base value, bounds and a list of modifiers. Value is
 * recomputed on each read by the subclass override. Each base change or modifier add or remove
 * pushes the new Value to subscribers. A new subscriber first receives the current Value, then
 * later changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;

public class Stat<T> : IObservable<T>
{
    protected T _baseValue;
    protected T _minValue;
    protected T _maxValue;
    protected List<StatModifier> modifiers = new List<StatModifier>();

    protected Subject<T> publisher = new Subject<T>();
    public T baseValue
    {
        get
        {
            return _baseValue;
        }
        set
        {
            _baseValue = value;
            PublishValue();
        }
    }
    public T Value
    { 
        get
        {
            return GetModifiedStatValue();
        }
    }

    public Stat(T initialValue, T minValue, T maxValue)
    {
        this._baseValue = initialValue;
        _minValue = minValue;
        _maxValue = maxValue;
    }

    /// <summary>
    /// The overload is chosen by argument type: AddModifier(0.1f) adds a multiply modifier and
    /// AddModifier(5) a flat one; keep the returned object to remove it later.
    /// </summary>
    public StatModifier AddModifier(float percent)
    {
        var modifier = new MultiplyStatModifier(percent);
        modifiers.Add(modifier);

        PublishValue();
        return modifier;
    }

    public StatModifier AddModifier(int flat)
    {
        var modifier = new FlatStatModifier(flat);
        modifiers.Add(modifier);

        PublishValue();
        return modifier;
    }


    public void RemoveModifier(StatModifier modifier)
    {
        modifiers.Remove(modifier);
        PublishValue();
    }

    void PublishValue()
    {
        publisher.OnNext(Value);
    }

    /// <summary>
    /// Subclasses must override this; otherwise Value is always default(T).
    /// </summary>
    protected virtual T GetModifiedStatValue()
    {
        return default(T);
    }

    IDisposable IObservable<T>.Subscribe(IObserver<T> observer)
    {
        observer.OnNext(Value);
        return publisher.Subscribe(observer);
    }
}
