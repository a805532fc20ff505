using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Component script used to store a series of event that should occur in a serial fashion. Tween are supported, with delay in between. The object will remove itself once the set of events have passed.
/// Usage: when a target object (gameObject) wants to store a series of event to trigger in a serial manner, simply call via script:
/// pQueue.AddQueue(gameObject, <refer to param descriptions below>);
/// NOTE: you can add to a queue that is already available but not yet finished. If you need to create an explicit new set, call pQueue.Stop(gameObject) first.
/// </summary>
public class pQueue : MonoBehaviour
{
	/// <summary>
	/// One queued entry. Which fields matter depends on type. delay is always the wait after this
	/// entry runs, before the next entry starts.
	/// </summary>
	public class pQueueItem
	{
		public QueueType type;
        public GameObject parent;
		public pTweenParams param;
		public Action callback;
		public Action<object> callbackWithParam;
		public object callbackParam;
		public float delay;

		public enum QueueType
		{
			Tween = 0,
			Function,
			Nop
		}
	}
	
	// Marks if the items set should be repeated (looped)
	public bool repeat;
	// Delay used internally
	public float delay;
	// Items to process serially
	public List<pQueueItem> items = new List<pQueueItem>();
	/// <summary>
	/// Entries still to run in this pass, consumed from the front. items keeps the whole set so a
	/// repeating queue can refill this list. Every Add method appends to both, so adding during a
	/// run extends the current pass.
	/// </summary>
	public List<pQueueItem> itemsProgress = new List<pQueueItem>();

	/// <summary>
	/// Static function that add a pQueue (or a set of item queue) to a target object
	/// </summary>
	/// <returns>The pQueue object appended to the specific GameObject</returns>
	/// <param name="parent">Target GameObject to add this queue set to.</param>
	/// <param name="repeat">Should this queue set repeat itself</param>
	public static pQueue AddQueue(GameObject parent, bool repeat = false)
	{
		// AddComponent always creates a new component. Several queues on one GameObject therefore
		// run side by side, each with its own timer.
		pQueue instance = parent.AddComponent<pQueue>();
		instance.repeat = repeat;

		return instance;
	}
	
	/// <summary>
	/// Stop all the associated queue with a given GameObject
	/// </summary>
	/// <param name="parent">Target object to free up from all the events that are set out to occur serially.</param>
	public static void Stop(GameObject parent)
	{
		pQueue[] instances = parent.GetComponents<pQueue>();
		foreach (pQueue t in instances)
		{
			// DestroyImmediate rather than Destroy, so the removed queues are gone at once and
			// cannot fire another item later in this frame.
			DestroyImmediate(t);
		}
	}
	
	/// <summary>
	/// Function used to enqueue pTween objects. All the param used follows the pTween script.
	/// </summary>
	/// <param name="parent">Parent.</param>
	/// <param name="param">Parameters.</param>
	/// <param name="delay">Delay.</param>
	public void AddTween(GameObject parent, pTweenParams param, float delay = 0f)
	{
		pQueueItem item = new pQueueItem();
		item.type = pQueueItem.QueueType.Tween;
        item.parent = parent;
		item.param = param;
		item.delay = delay;
		items.Add(item);
		itemsProgress.Add(item);
	}
	
	/// <summary>
	/// Function used to enqueue methods to the gameobject.
	/// </summary>
	/// <param name="callback">Callback.</param>
	/// <param name="delay">Delay.</param>
	public void AddFunction(Action callback, float delay = 0f)
	{
		pQueueItem item = new pQueueItem();
		item.type = pQueueItem.QueueType.Function;
		item.callback = callback;
		item.callbackParam = null;
		item.delay = delay;
		items.Add(item);
		itemsProgress.Add(item);
	}
	
	/// <summary>
	/// Function used to enqueue methods with param to the gameobject.
	/// </summary>
	/// <param name="callback">Callback.</param>
	/// <param name="callbackParam">Param.</param>
	/// <param name="delay">Delay.</param>
	public void AddFunction(Action<object> callback, object callbackParam, float delay = 0f)
	{
		pQueueItem item = new pQueueItem();
		item.type = pQueueItem.QueueType.Function;
		item.callbackWithParam = callback;
		item.callbackParam = callbackParam;
		item.delay = delay;
		items.Add(item);
		itemsProgress.Add(item);
	}
	
	/// <summary>
	/// Adds a funciton node wait delay.
	/// </summary>
	/// <param name="delay">Delay.</param>
	public void AddDelay(float delay)
	{
		pQueueItem item = new pQueueItem();
		item.type = pQueueItem.QueueType.Nop;
		item.delay = delay;
		items.Add(item);
		itemsProgress.Add(item);
	}
	
	/// <summary>
	/// Gets the total amount of time the queue will spend executing every item until it finished, as the sum of the item delays.
	/// </summary>
	/// <returns>The run time.</returns>
	public float GetTime()
	{
		float total = 0;
		foreach (pQueueItem item in items)
		{
			// The last item's delay counts too. Example: delays 0.5, 0 and 1 give 1.5. Without
			// repeat, the component is destroyed on the frame after the last item runs, so that
			// final delay is never waited out. With repeat, it is the gap before the pass
			// restarts.
			total += item.delay;
		}
		return total;
	}
	
	void Update()
	{
		if (itemsProgress.Count <= 0)
		{
			if (repeat)
			{
				// Refills with the same item objects, so every pass reuses the same params and
				// callbacks.
				foreach (pQueueItem item in items)
				{
					itemsProgress.Add(item);
				}
			}
			else
			{
				// Destroy is deferred to the end of the frame. The return keeps this frame from
				// reading the empty list.
				Destroy(this);
				return;
			}
		}
		
		// delay starts at 0, so the first item runs on the first Update. Time.deltaTime is scaled,
		// so a time scale of 0 freezes the queue.
		delay -= Time.deltaTime;
		if (delay <= 0f)
		{
			pQueueItem item = itemsProgress[0];
			executeItem(item);
			// At most one item runs per frame. The new delay replaces the counter instead of
			// adding to it, so any overshoot is dropped. Example: with a 0.2 s delay and 0.15 s
			// frames, the next item runs after 0.3 s.
			delay = item.delay;
			itemsProgress.RemoveAt(0);
		}
	}
	
	// Execute the item in queue
	void executeItem(pQueueItem item)
	{
		if (item.type == pQueueItem.QueueType.Tween)
		{
            // The tween goes onto item.parent, which need not be this queue's GameObject.
            pTween.AddTween(item.parent, item.param);
		}
		else if (item.type == pQueueItem.QueueType.Function)
		{
			// If both forms are set, both are called, the parameter form first. Nop items match
			// neither branch and only add their delay.
			if (item.callbackWithParam != null)
				item.callbackWithParam(item.callbackParam);
			if (item.callback != null)
				item.callback();
		}
	}
}
