// Stand-in for NGUI's BetterList<T> (the list behind UICamera.list / UIToggle.list): a growable array whose count is `size`.
using System.Collections.Generic;

public class BetterList<T>
{
	public T[] buffer = new T[0];
	public int size = 0;

	public T this[int i] { get { return buffer[i]; } set { buffer[i] = value; } }

	public void Add(T item)
	{
		if (size == buffer.Length) System.Array.Resize(ref buffer, size == 0 ? 8 : size * 2);
		buffer[size++] = item;
	}

	public bool Remove(T item)
	{
		int i = IndexOf(item);
		if (i < 0) return false;
		RemoveAt(i);
		return true;
	}

	/// <summary>
	/// NGUI ignores a bad index; here one at or past size drops the last item.
	/// </summary>
	public void RemoveAt(int index)
	{
		for (int i = index; i < size - 1; ++i) buffer[i] = buffer[i + 1];
		buffer[--size] = default(T);
	}

	public int IndexOf(T item)
	{
		var cmp = EqualityComparer<T>.Default;
		for (int i = 0; i < size; ++i) if (cmp.Equals(buffer[i], item)) return i;
		return -1;
	}

	public bool Contains(T item) { return IndexOf(item) >= 0; }
}
