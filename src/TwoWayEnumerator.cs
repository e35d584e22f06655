using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Walks a list both ways. Stepping past either end returns false and stays where it is.
/// </summary>
public class TwoWayEnumerator<T> : ITwoWayEnumerator<T> {
	readonly IList<T> _items;
	int _index = -1;

	public TwoWayEnumerator (IList<T> items) {
		_items = items;
	}

	public T Current {
		get { return _items [_index]; }
	}

	object IEnumerator.Current {
		get { return Current; }
	}

	public bool MoveNext () {
		if (_index + 1 >= _items.Count) {
			return false;
		}
		_index++;
		return true;
	}

	public bool MovePrevious () {
		if (_index <= 0) {
			return false;
		}
		_index--;
		return true;
	}

	public void Reset () {
		_index = -1;
	}

	public void Dispose () {
	}
}
