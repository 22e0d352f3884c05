/*
 * A ring-buffer queue over a fixed array. m_Head marks the oldest item and m_Count how many
 * follow, wrapping modulo the capacity, which must be positive.
 */
using System;

// A fixed-size queue; when full, Enqueue drops the oldest item.
public class CircularBuffer<T>
{
    private T[] m_Items;
    private int m_Head;
    private int m_Count;

    public CircularBuffer(int capacity)
    {
        m_Items = new T[capacity];
    }

    public int Count { get { return m_Count; } }

    public void Enqueue(T item)
    {
        // When the buffer is full this slot is the head, so the oldest item is overwritten and the
        // head moves on: capacity 3 holding A, B, C, then Enqueue D, leaves B, C, D.
        m_Items[(m_Head + m_Count) % m_Items.Length] = item;
        if (m_Count < m_Items.Length) {
            m_Count++;
        }
        else {
            m_Head = (m_Head + 1) % m_Items.Length;
        }
    }

    public T Dequeue()
    {
        if (m_Count == 0) {
            throw new InvalidOperationException("CircularBuffer is empty");
        }
        T item = m_Items[m_Head];
        m_Items[m_Head] = default(T);
        m_Head = (m_Head + 1) % m_Items.Length;
        m_Count--;
        return item;
    }
}
