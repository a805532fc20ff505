/*
 * Runs HTTP requests through Unity's WWW class from a lazily created singleton component and hands
 * each result to a callback polled from Update. SendRequest starts a request at once, while
 * QueueRequestTexture parks texture downloads in a first-in-first-out queue. Update drains that
 * queue one item per frame while fewer than MAX_QUEUE_REQUESTS queued requests are in flight. Each
 * frame every active request is checked: a successful empty body is retried, a finished request
 * reports Ok or Error, and one whose time budget runs out reports Timeout, after which it is
 * removed.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class HttpManager : SafeDestroyScript {
  /// <summary>
  /// Starts at 1 so every queue id is positive. Requests sent directly keep queueId 0, which Update
  /// uses to tell the two kinds apart.
  /// </summary>
  private long highestQueueId = 1;
  private int MAX_QUEUE_REQUESTS = 2;
  private List<HttpQueueItem> queue = new List<HttpQueueItem>();
  private List<HttpRequestInfo> requests = new List<HttpRequestInfo>();

  private HttpManager() {}
 
  private static HttpManager _instance = null;
 
  public static bool Exists() {
    return _instance != null;
  }
 
  /// <summary>
  /// Creates a GameObject carrying this component on first access; Exists lets callers check for it
  /// without triggering that.
  /// </summary>
  public static HttpManager Instance {
    get {
      if (_instance == null) {
        GameObject go = new GameObject("HttpManager");
        _instance = go.AddComponent<HttpManager>();
        _instance.initParams(); 
      }
      return _instance;
    }
  }
  
  protected override void safeDestroy() {
  }
  
  private void initParams() { 
    this.requests = new List<HttpRequestInfo>();
  }

  public class HttpRequestResult {
    public HttpRequestResultType resultType;
    public string text = string.Empty;
    public byte[] rawData;
    public Texture2D texture;
    public float roundtripTime = -1;
  }
  
  public class HttpRequestParam {
    public string key;
    public string val;
    public HttpRequestParam(string k, string v) {
      this.key = k;
      this.val = v;
    }
  }
  
  public enum HttpRequestResultType {
    Ok, Error, Timeout
  }
  
  public delegate void HttpRequestCallback(HttpRequestResult result);
  
  private class HttpQueueItem {
    public long id;
    public string url;
    public HttpRequestCallback callback;
    public float timeout;
    public List<HttpRequestParam> requestParams;
    public bool isTexture;
  }
  
  private class HttpRequestInfo {
    public static int MAX_TRIES = 5;
    public bool isTexture;
    public HttpRequestCallback callback;
    public WWW www;
    public string url;
    public List<HttpRequestParam> requestParams;
    public float timeLeft;
    public float startTime;
    public int triesLeft = MAX_TRIES;
    public long queueId;
    
    /// <summary>
    /// Starts a new attempt, reusing the same fields on retry: a POST form when parameters are
    /// given and a GET otherwise. reqParams only feeds the log line. Each call uses up one try and
    /// restarts the round-trip clock.
    /// </summary>
    public void Init() {
    string reqParams = string.Empty;
    if (requestParams == null) {
      this.www = new WWW(this.url);
    }
    else {
      WWWForm form = new WWWForm();
      foreach (HttpRequestParam p in requestParams) {
      form.AddField(p.key, p.val);
      reqParams += p.key + "=" + p.val + "&";
      }
      this.www = new WWW(this.url, form);
    }
    Utils.DebugLog("Request started: " + url + " ||| " + reqParams);
    this.triesLeft--;
    this.startTime = Time.realtimeSinceStartup;
    }
  }

  public void SendRequestTexture(string url, HttpRequestCallback callback, float timeout) {
    this.SendRequest(url, callback, timeout, null, true);
  }
  
  public long QueueRequestTexture(string url, HttpRequestCallback callback, float timeout) {
    HttpQueueItem item = new HttpQueueItem();
    item.id = highestQueueId++;
    item.url = url;
    item.callback = callback;
    item.timeout = timeout;
    item.requestParams = null;
    item.isTexture = true;
    this.queue.Add(item);
    return item.id;
  }
  
  /// <summary>
  /// Removes the first matching item from the waiting queue and from the active list without
  /// calling its callback.
  /// </summary>
  public void RemoveQueueItem(long queueId) {
    for (int i = 0; i < this.queue.Count; i++) {
      if (this.queue[i].id == queueId) {
      this.queue.RemoveAt(i);
      break;
      }
    }
    for (int i = 0; i < this.requests.Count; i++) {
      if (this.requests[i].queueId == queueId) {
        this.requests.RemoveAt(i);
        break;
      }
    }
  }

  public void SendRequest(string url, HttpRequestCallback callback, float timeout) {
    this.SendRequest(url, callback, timeout, null, false);
  }
  
  public void SendRequest(string url, HttpRequestCallback callback, float timeout, List<HttpRequestParam> requestParams) {
    this.SendRequest(url, callback, timeout, requestParams, false);
  }
      
  /// <summary>
  /// Starts the request immediately, with no concurrency limit, and leaves queueId at 0.
  /// </summary>
  private void SendRequest(string url, HttpRequestCallback callback, float timeout, List<HttpRequestParam> requestParams, bool isTexture) {
    HttpRequestInfo info = new HttpRequestInfo();
    info.callback = callback;
    info.timeLeft = timeout;
    info.isTexture = isTexture;
    info.url = url;
    info.requestParams = requestParams;
    info.Init();
    this.requests.Add(info);
  }

  private void Update () {
    int queueCount = 0;
    for (int x = 0; x < this.requests.Count; x++) {
      HttpRequestInfo info = this.requests[x];
      // Counted before the completion checks, so a queued request that finishes this frame still
      // counts against the limit until the next frame.
      if (info.queueId > 0) {
        queueCount++;
      }
      if (info.www.isDone) {
        // A successful but empty response is retried while tries remain, up to MAX_TRIES attempts
        // in all. timeLeft is not reset, so the timeout spans every attempt.
        if (info.www.error == null && info.www.bytes != null && info.www.bytes.Length == 0 && info.triesLeft > 0) {
          info.Init();
          Utils.DebugLog("[%s] Request returned ZERO size; RETRYING", info.url);
          continue;
        }          
        HttpRequestResult result = new HttpRequestResult();
        result.resultType = HttpRequestResultType.Ok;
        result.text = string.Empty;
        result.texture = null;
        result.rawData = null;
        if (info.www.error != null) {
          result.resultType = HttpRequestResultType.Error;
          result.text = info.www.error;
          Utils.DebugLog("[%s] Request done; ERROR %s", info.url, result.text);
        }
        else if (info.isTexture) {
          result.texture = info.www.textureNonReadable;
        }
        else {
          result.text = info.www.text;
          result.rawData = info.www.bytes;
          Utils.DebugLog("[%s] Request done; OK %s", info.url, string.Empty);
        }
        // Round-trip time is reported only when the first attempt finished, since each later
        // attempt restarts startTime.
        if (info.triesLeft == HttpRequestInfo.MAX_TRIES - 1) {
          result.roundtripTime = Time.realtimeSinceStartup - info.startTime;
        }
        info.callback(result);
        // The x-- keeps the loop on the element that shifted into this slot.
        this.requests.RemoveAt(x);
        x--;
      }
      else {
        // The budget shrinks by frame time only while the download is unfinished, so a response
        // that is already done is never reported as a timeout.
        info.timeLeft -= Time.deltaTime;
        if (info.timeLeft < 0) {
          Utils.DebugLog("Request TIMED OUT (ul progress: %.2f, dl progress: %.2f)", info.www.uploadProgress, info.www.progress);
          HttpRequestResult result = new HttpRequestResult();
          result.resultType = HttpRequestResultType.Timeout;
          info.callback(result);
          this.requests.RemoveAt(x);
          x--;
        }
      }
    }
    // At most one queued item is started per frame.
    if (queueCount < MAX_QUEUE_REQUESTS && queue.Count > 0) {
      HttpQueueItem item = queue[0];
      queue.RemoveAt(0);

      HttpRequestInfo info = new HttpRequestInfo();
      info.callback = item.callback;
      info.timeLeft = item.timeout;
      info.isTexture = item.isTexture;
      info.url = item.url;
      info.requestParams = item.requestParams;
      info.queueId = item.id;
      info.Init();
      this.requests.Add(info);
    }
  }

  /// <summary>
  /// Abandons every active request without invoking callbacks; waiting queue items are kept and
  /// will still start.
  /// </summary>
  public void CleanUp() {
    this.requests = new List<HttpRequestInfo>();
  }
}
