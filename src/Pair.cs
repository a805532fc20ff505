//
//
//
public class Pair<K,V> {
	
	public Pair(K key, V val) {
		this.key = key;
		this.val = val;
	}

	/// <summary>
	/// Key and Value are mutable, so the list helpers in Utils can change a pair in place.
	/// </summary>
	protected K key;
	public K Key {
		get { return this.key; }
		set { this.key = value; }
	}

	protected V val;
	public V Value {
		get { return this.val; }
		set { this.val = value; }
	}
}
