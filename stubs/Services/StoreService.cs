// Stand-in for an app store's billing (Google Play, Amazon): the store loads its item list with no
// prices, and a purchase answers unpaid unless answerPaid is set (only a test's own call sets it).
// Each store is a subclass named after it.
using System;
using UnityEngine;

public class StoreService {
	private readonly string store;

	protected StoreService(string store) {
		this.store = store;
	}

	internal bool answerPaid;
	private bool loaded;

	public bool IsEnabled() {
		return true;
	}

	public bool IsLoaded() {
		return loaded;
	}

	/// <summary>
	/// Loading the item list is announced once with IAPUpdateEvent STATE_CHANGED.
	/// </summary>
	public void Init() {
		if (!loaded) {
			loaded = true;
			EventManager.Instance.QueueEvent(new IAPUpdateEvent(IAPUpdateEvent.STATE_CHANGED, 0));
		}
	}

	public string GetPrice(string sku) {
		return null;
	}

	public void Purchase(string sku, Action<bool> onDone) {
		Debug.Log(store + ": purchase " + sku + (answerPaid ? " paid" : " not paid"));
		onDone(answerPaid);
	}
}
