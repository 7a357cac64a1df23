using System.Collections.Generic;

/// <summary>A stack whose top is the last item pushed. Peek and Pop on an empty stack give default(T).</summary>
public class StackedList<T>
{
    public List<T> list = new List<T>();

    public int Count
    {
        get { return list.Count; }
    }

    public void Push(T item)
    {
        list.Add(item);
    }

    public T Pop()
    {
        T top = Peek();
        if (list.Count > 0)
        {
            list.RemoveAt(list.Count - 1);
        }
        return top;
    }

    public T Peek()
    {
        return list.Count > 0 ? list[list.Count - 1] : default(T);
    }

    public void Remove(T item)
    {
        list.Remove(item);
    }

    public void Flush()
    {
        list.Clear();
    }
}
