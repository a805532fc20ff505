/*
 * Runs callbacks after a delay measured in frame time. They run either on a scene-persistent
 * shared object from Instance or on a component that Add attaches to a given GameObject. Later
 * queues an entry, and Update counts every entry down each frame, then fires and removes the
 * expired ones. Clear drops all entries whose callback matches, and FireAll runs them early.
 * Components created by Add remove themselves once their queue is empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class ThreadsafeTimer : MonoBehaviour {

    /// <summary>
    /// Set only by Add for components it creates, so the object from Instance keeps running with an
    /// empty queue.
    /// </summary>
    protected bool destroyOnEmpty = false;
    private List<TimerStruct> queue = new List<TimerStruct>();
    private class TimerStruct
    {
        public System.Action<object> callback;
        public object param;
        public float timeLeft;
    }

    private ThreadsafeTimer() { }

    private static ThreadsafeTimer _instance = null;
    public static ThreadsafeTimer Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("ThreadsafeTimer");
                _instance = go.AddComponent<ThreadsafeTimer>();
                GameObject.DontDestroyOnLoad(go); // keep alive across scenes
            }
            return _instance;
        }
    }

    /// <summary>
    /// Reuses an existing component on par, leaving its destroyOnEmpty setting as it is.
    /// </summary>
    public static ThreadsafeTimer Add ( GameObject par )
    {
        ThreadsafeTimer tt = par.GetComponent<ThreadsafeTimer>();
        if ( tt == null )
        {
            tt = par.AddComponent<ThreadsafeTimer>();
            tt.destroyOnEmpty = true;
        }
        return tt;
    }
  
    public void Later(float seconds, System.Action<object> callback, object param = null)
    {
        // Zero or negative delays run synchronously inside Later instead of being queued.
        if (seconds <= 0) { callback(param); } 
        else
        {
            var ts = new TimerStruct();
            ts.callback = callback;
            ts.param = param;
            ts.timeLeft = seconds;
            queue.Add(ts);
        }
    }

    public void Clear(System.Action<object> callback)
    {
        for (int c = 0; c < queue.Count; c++)
        {
            if (queue[c].callback == callback)
            {
                queue.RemoveAt(c);
                // Stepping c back after RemoveAt revisits the index the next entry shifted into,
                // so consecutive matches are all handled.
                c--;
            }
        }
    }

    public void FireAll(System.Action<object> callback)
    {
        for (int c = 0; c < queue.Count; c++)
        {
            if (queue[c].callback == callback)
            {
                queue[c].callback(queue[c].param);
                queue.RemoveAt(c);
                c--;
            }
        }
    }

    private void OnTimerCallback(TimerStruct timerStruct)
    {
        queue.Add(timerStruct);
    }

    void Update()
    {
        foreach (var item in queue)
        {
            // Each frame subtracts Time.deltaTime. For example, a 0.5 s delay at 60 fps expires
            // after about 31 frames, because the check below is strictly less than zero.
            item.timeLeft -= Time.deltaTime;
        }
        for (int c = 0; c < queue.Count; c++)
        {
            if (queue[c].timeLeft < 0f)
            {
                queue[c].callback(queue[c].param);
                queue.RemoveAt(c);
                c--;
            }
        }
        // Destroy(this) removes only this component, not its GameObject.
        if (destroyOnEmpty && queue.Count <= 0)
        {
            Destroy(this);
        }
    }
}
