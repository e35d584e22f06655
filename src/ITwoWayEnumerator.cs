/*
 * Extends an enumerator with a step backwards, so callers can move both ways.
 */
using System.Collections;
using System.Collections.Generic;

public interface ITwoWayEnumerator<out T> : IEnumerator<T> {
	bool MovePrevious ();
}
