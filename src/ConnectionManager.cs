/*
 * Keeps the game client in step with the server. Player actions are queued, written to a persisted
 * local history and posted in batches, and a synchronize request registers or authenticates the
 * player and replays that history. The per-frame Update has two modes: while unsynchronized it
 * counts down a retry delay and calls synchronize; while synchronized it refreshes messages on a
 * timer and sends the queue when the send deadline passes or the queue fills. HTTP callbacks move
 * it between the two modes, and forceSync drops it back to unsynchronized on failure. The queue,
 * the history in MobilePrefs and the flags below are shared by every step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ConnectionManager : SafeEventListener
{
    /// <summary>
    /// Invoked with the server's response for one queued action, and only while synchronized.
    /// </summary>
    public delegate void ActionCallback(ActionResponse response);

    /// <summary>
    /// Seconds added to the Unix timestamp to schedule the next message refresh.
    /// </summary>
    static int MESSAGES_DELAY = 600;
    /// <summary>
    /// Seconds the unsynchronized retry countdown restarts from after each synchronize call.
    /// </summary>
    static float SYNC_DELAY = 30;
    /// <summary>
    /// Seconds an action added through QueueAction waits before its batch is due.
    /// </summary>
    static float SEND_DELAY = 5;
    /// <summary>
    /// Timeout passed to every HTTP request made here.
    /// </summary>
    static float TIMEOUT = 25;

    private static ConnectionManager _instance;

    public static ConnectionManager Instance
    {
        get
        {
            // On first access a new GameObject carrying the component is created and registered
            // for ConnectionStateEvent. safeDestroyInner clears the field, so a later access
            // builds a fresh instance.
            if (_instance == null) {
                GameObject go = new GameObject("ConnectionManager");
                _instance = go.AddComponent<ConnectionManager>();
                _instance.initParams();
            }

            return _instance;
        }
    }

    protected override void safeDestroyInner()
    {
        _instance = null;
    }

    public void Nop() {}

    //public members

    public bool IsSynchronized
    {
        get {
            return isSynchronized;
        }

        set {
            // Setting goes through updateSynchronization, so a ConnectionStateEvent is queued as
            // well.
            updateSynchronization(value);
        }
    }

    /// <summary>
    /// Sent as gd_sid with each action batch and overwritten by every parsed sync answer.
    /// </summary>
    public int GameDataSessionId {
        get {
            return gameDataSessionId;
        }
        set {
            gameDataSessionId = value;
        }
    }

    public SyncServerParameters ServerParams {
        get {
            return serverParams;
        }
    }

    /// <summary>
    /// Sent as sid with each action batch and overwritten by every parsed sync answer, even one
    /// whose result code is not OK.
    /// </summary>
    public string SessionId {
        get {
            return sessionId;
        }
        set {
            sessionId = value;
        }
    }

    //internal members

    private class QueueItem
    {
        public ActionData data;
        /// <summary>
        /// May be null. It runs from processActionResponse once the matching response arrives.
        /// </summary>
        public ActionCallback callback;
    }

    /// <summary>
    /// Shape of the actions.php reply: an overall result code, a message and one response per
    /// handled action.
    /// </summary>
    private class ActionRawResult
    {
        public int result;
        public string message = string.Empty;
        public List<ActionResponse> responses = new List<ActionResponse>();

        public static ActionRawResult Deserialize(object val) {
            ActionRawResult data = new ActionRawResult();

            try {
                Dictionary<string, object> dict = (Dictionary<string, object>)val;

                data.result = Json.Deserializer.SafeInt(dict, "result", data.result);
                data.message = Json.Deserializer.SafeString(dict, "message", data.message);

                // A missing or non-list responses key throws and is swallowed. The responses list
                // then stays empty, while result and message keep what was already read.
                List<object> list = dict["responses"] as List<object>;
                foreach (object item in list) {
                    data.responses.Add(ActionResponse.Deserialize(item));
                }
            } catch {}

            return data;
        }
    }

    private ConnectionManager() {}

    /// <summary>
    /// Actions not yet answered by the server, in insertion order. Every send posts all of them.
    /// </summary>
    private List<QueueItem> actionQueue = new List<QueueItem>();
    /// <summary>
    /// Unix time of the next automatic message refresh; 0 means none is scheduled.
    /// </summary>
    private int nextMessagesTime = 0;

    /// <summary>
    /// Time.time value after which the queue may be sent.
    /// </summary>
    private float actionSendTime = 0;
    /// <summary>
    /// Seconds left before the next synchronize attempt while unsynchronized. A value at or below
    /// zero means retry on the next frame.
    /// </summary>
    private float nextSyncDelay = -1;

    /// <summary>
    /// At most one actions request is in flight at a time.
    /// </summary>
    private bool actionIsBeingSent = false;
    private bool isSynchronized = false;
    /// <summary>
    /// After a failed synchronize, the next attempt sends only a ping.
    /// </summary>
    private bool hasSynchronizeFailed = false;
    private bool shouldSafeSync = false;
    private bool synchronizationInProgress = false;
    private int gameDataSessionId = -1;

    private SyncServerParameters serverParams = new SyncServerParameters();

    private string sessionId = string.Empty;
    /// <summary>
    /// Ids of history entries noted during a register request. They are removed once that request's
    /// answer arrives with valid data.
    /// </summary>
    private List<long> unregisteredLocalQueue = new List<long>();

    //immplementation

    void initParams()
    {
        // Listens for GET_STATE so the current connection state can be announced again.
        EventManager.Instance.AddListener(this, "ConnectionStateEvent");
    }

    public long QueueAction(ActionData data)
    {
        return QueueAction(data, null);
    }

    public long QueueAction(ActionData data, ActionCallback callback)
    {
        long res = addAction(data, callback);

        // Each queued action pushes the send deadline to 5 seconds from now. Steady queuing
        // therefore keeps delaying the batch until the queue reaches MAX_ACTIONS_QUEUE.
        actionSendTime = Time.time + SEND_DELAY;

        return res;
    }

    public void SendActions()
    {
        // Moving the deadline into the past and running Update at once sends the queue
        // immediately, provided the client is synchronized, no request is in flight and no message
        // refresh is due. Otherwise the queue keeps waiting.
        actionSendTime = Time.time - 1;
        Update();
    }

    public long SendAction(ActionData data)
    {
        return SendAction(data, null);
    }

    public long SendAction(ActionData data, ActionCallback callback)
    {
        long res = addAction(data, callback);

        SendActions();

        return res;
    }

    long addAction(ActionData data, ActionCallback callback)
    {
        // The persisted counter is increased before use, so ids keep rising across restarts. Any
        // id and timeParam1 the caller set are overwritten.
        MobilePrefs.Instance.LastLocalHistoryId++;
        QueueItem item = new QueueItem();
        item.data = data;
        item.data.id = MobilePrefs.Instance.LastLocalHistoryId;
        item.data.timeParam1 = Utils.GetUnixTimestamp();
        item.callback = callback;
        actionQueue.Add(item);

        // Actions with these codes go only into the in-memory queue and are never written to the
        // persisted history, so they are lost whenever the queue is cleared.
        List<int> notQueued = new List<int>();
        notQueued.Add(Constants.ACTION_REFRESH_MESSAGES);
        notQueued.Add(Constants.ACTION_FACEBOOK_UPDATE);
        notQueued.Add(Constants.ACTION_FACEBOOK_LOG_OUT);
        notQueued.Add(Constants.ACTION_FRIENDS_UPDATE);
        notQueued.Add(Constants.ACTION_GET_WHEEL);

        if (notQueued.Contains(data.action))
        {
            return item.data.id;
        }

        // All other actions are appended to the persisted history and assigned back so MobilePrefs
        // stores the change. They stay there until a server response or a sync answer names their
        // id.
        List<ActionData> history = MobilePrefs.Instance.LocalHistory;
        history.Add(data);
        MobilePrefs.Instance.LocalHistory = history;

        return item.data.id;
    }

    public void RefreshMessages()
    {
        // Clearing the timer stops Update from issuing the refresh again while this one is
        // pending. onRefreshMessages schedules the next one.
        nextMessagesTime = 0;

        ActionData data = new ActionData();
        data.action = Constants.ACTION_REFRESH_MESSAGES;
        SendAction(data, onRefreshMessages);
    }

    void Update()
    {
        if (isSynchronized)
        {
            // A pending safe sync waits until no batch is in flight, then uses the whole frame.
            if (!actionIsBeingSent && shouldSafeSync) {
                synchronize(null);
                shouldSafeSync = false;
                return;
            }

            // A due message refresh takes precedence over a batch send in the same frame.
            if (nextMessagesTime != 0 && nextMessagesTime < Utils.GetUnixTimestamp())
            {
                Utils.DebugLog("ACTION_REFRESH_MESSAGES");
                RefreshMessages();
            }
            else if ((Time.time > actionSendTime && actionQueue.Count > 0) || actionQueue.Count >= Constants.MAX_ACTIONS_QUEUE) {
                if (!actionIsBeingSent)
                {
                    sendActions();
                }
            }
        }
        else
        {
            if (nextSyncDelay > 0)
            {
                // Frame time counts the delay down. From SYNC_DELAY of 30 it reaches zero after
                // about 30 seconds of frames.
                nextSyncDelay -= Time.deltaTime;
            }

            // No new attempt starts while one is pending. A sync whose answer leaves the client
            // unsynchronized is retried once the countdown runs out.
            if (!synchronizationInProgress && nextSyncDelay <= 0) {
                synchronize(null);
            }
        }
    }

    void onRefreshMessages(ActionResponse response) {
        // stringParam1 of the response carries a JSON document, which is parsed a second time
        // here.
        RefreshMessagesResult result = RefreshMessagesResult.Deserialize(Json.Deserialize(response.stringParam1));

        // Messages are replaced only when the result contains some; friends and section data are
        // always replaced.
        if (result.messages.Count > 0) {
            GameManager.Instance.Messages = result.messages;
            EventManager.Instance.QueueEvent(new ValueUpdateEvent(ValueUpdateEvent.MESSAGES, true));
        }

        GameManager.Instance.Friends = result.friends;
        GameManager.Instance.SectionUnlockFriends = result.sectionUnlockFriends;
        GameManager.Instance.UnlockedSections = result.unlockedSections;
        GameManager.Instance.CheckSectionUnlock();
        EventManager.Instance.QueueEvent(new ValueUpdateEvent(ValueUpdateEvent.MAP, true));

        // The next refresh is due MESSAGES_DELAY (600) seconds after this answer.
        nextMessagesTime = Utils.GetUnixTimestamp() + MESSAGES_DELAY;
    }

    void sendActions() {
        if (actionIsBeingSent) {
            return;
        }

        // Each item is cloned with its timestamp made relative, so the queued originals keep
        // absolute times. Items stay queued until their responses arrive.
        List<ActionData> actions = new List<ActionData>();
        foreach (QueueItem item in actionQueue) {
            actions.Add(cloneAndUpdateAction(item.data));
        }

        string jsonActions = Json.Serialize(actions);

        List<HttpManager.HttpRequestParam> paramList = new List<HttpManager.HttpRequestParam>();
        paramList.Add(new HttpManager.HttpRequestParam("actions", jsonActions));
        paramList.Add(new HttpManager.HttpRequestParam("device_hash", MobilePrefs.Instance.DeviceHash));
        paramList.Add(new HttpManager.HttpRequestParam("platform", GameUtils.GetPlatform()));

        HttpManager.Instance.SendRequest(Sprintf.s("%s%s?sid=%s&gd_sid=%d", Config.APP_URL, "actions.php", sessionId, gameDataSessionId), actionCallback, TIMEOUT, paramList);

        // Set after SendRequest returns; actionCallback clears it.
        actionIsBeingSent = true;
    }

    ActionData cloneAndUpdateAction(ActionData origin)
    {
        ActionData data = origin.Clone();

        data.timeParam1 = Utils.TsToRelative(data.timeParam1);

        return data;
    }

    void actionCallback(HttpManager.HttpRequestResult result)
    {
        // Cleared first, so a new batch can go out even when this result fails.
        actionIsBeingSent = false;

        if (result.resultType == HttpManager.HttpRequestResultType.Error
            || result.resultType == HttpManager.HttpRequestResultType.Timeout)
        {
            Utils.DebugLog("actionCallback: ERROR");
            // On a transport failure the in-memory queue is dropped. Persisted history entries
            // remain and are sent with the next synchronize of a registered player.
            forceSync();

            return;
        }

        try {
            Utils.DebugLog(result.text);

            ActionRawResult actionResult = ActionRawResult.Deserialize(Json.Deserialize(result.text));

            foreach (ActionResponse response in actionResult.responses) {
                // Each answered id leaves the persisted history even while unsynchronized, but its
                // queue entry and callback are handled only while synchronized.
                removeLocalHistoryId(response.id);

                if (isSynchronized) {
                    processActionResponse(response);
                }
            }

            // A non-OK result is checked after the responses are applied, so those still count. It
            // then falls into the catch, which forces a sync.
            if (actionResult.result != Constants.RESULT_OK) {
                throw new Exception("Invalid result");
            }
        }
        catch (Exception ex) {
            Utils.DebugLog("Catching exception in actionCallback");
            Utils.DebugLog(ex.Message);
            forceSync();
        }
    }

    void forceSync()
    {
        Utils.DebugLog("Forcing sync");

        // The queue is dropped and the state goes to connecting. Clearing hasSynchronizeFailed
        // makes the next attempt a full synchronize, and a zero delay lets Update start it on the
        // next frame if none is in progress.
        actionQueue = new List<QueueItem>();
        actionIsBeingSent = false;
        updateSynchronization(false);
        hasSynchronizeFailed = false;
        nextSyncDelay = 0;
    }

    protected override void HandleEvent(IEvent e) {
        if (e is ConnectionStateEvent) {
            ConnectionStateEvent ev = (ConnectionStateEvent)e;

            if (ev.type == ConnectionStateEvent.GET_STATE) {
                // Queues the current state again without changing it.
                updateSynchronization(isSynchronized);
            }
        }
    }

    void updateSynchronization(bool val) {
        Utils.DebugLog("isSynchronized %s", val ? "true" : "false");
        isSynchronized = val;
        EventManager.Instance.QueueEvent(new ConnectionStateEvent(isSynchronized ? ConnectionStateEvent.STATE_CONNECTED : ConnectionStateEvent.STATE_CONNECTING));
    }

    void processActionResponse(ActionResponse result) {
        // Every queue entry with the id is removed before the first match's callback runs, so the
        // callback sees a queue without that item.
        for (int i = 0; i < actionQueue.Count; i++) {
            if (actionQueue[i].data.id == result.id) {
                QueueItem item = actionQueue[i];

                removeQueueId(result.id);

                if (item.callback != null) {
                    item.callback(result);
                }

                return;
            }
        }
    }

    string getLevelDataJson()
    {
        // Example: levels with id 1 version 2 and id 3 version 1 give [[1,2],[3,1]]. The Substring
        // drops the comma after the last pair.
        string jsonInfo = "[";

        foreach (Constants.Level level in GameUtils.GetLevelsList()) {
            jsonInfo += Sprintf.s("[%d,%d],", level.id, level.version);
        }

        return jsonInfo.Substring(0, jsonInfo.Length - 1) + "]";
    }

    void synchronize(System.Action callback = null) {
        Utils.DebugLog("synchronize()");

        // Set before the request so Update won't start another one; both callbacks clear it.
        synchronizationInProgress = true;

        GameData gameData = GameManager.Instance.GetSyncData();
        // Life timestamps go out relative, and syncCallback converts the returned ones back with
        // TsToAbsolute.
        gameData.lastLifeTime = Utils.TsToRelative(gameData.lastLifeTime);
        gameData.lastLifeTimeFb = Utils.TsToRelative(gameData.lastLifeTimeFb);

        // Reset on each attempt, so only ids noted for this register request are removed by its
        // answer.
        unregisteredLocalQueue = new List<long>();

        // After a failed sync only a ping is sent. On success, syncCallbackPing clears the failure
        // and zeroes the delay, so the full request follows on the next frame.
        if (hasSynchronizeFailed)
        {
            List<HttpManager.HttpRequestParam> paramList = new List<HttpManager.HttpRequestParam>();
            paramList.Add(new HttpManager.HttpRequestParam("action", "ping"));

            HttpManager.Instance.SendRequest(Sprintf.s("%s%s", Config.APP_URL, "synchronize.php"), syncCallbackPing, TIMEOUT, paramList);
        }
        else
        {
            List<HttpManager.HttpRequestParam> paramList = new List<HttpManager.HttpRequestParam>();
            paramList.Add(new HttpManager.HttpRequestParam("platform", GameUtils.GetPlatform()));

            // Registered players authenticate with the stored user id and hashes; others send
            // their whole game data to register.
            if (MobilePrefs.Instance.IsUserRegistered) {
                paramList.Add(new HttpManager.HttpRequestParam("action", "synchronize"));
                paramList.Add(new HttpManager.HttpRequestParam("user_id", MobilePrefs.Instance.UserId.ToString()));
                paramList.Add(new HttpManager.HttpRequestParam("hash", MobilePrefs.Instance.AuthHash));
                paramList.Add(new HttpManager.HttpRequestParam("device_hash", MobilePrefs.Instance.DeviceHash));
            } else {
                paramList.Add(new HttpManager.HttpRequestParam("action", "register"));
                paramList.Add(new HttpManager.HttpRequestParam("data", Json.Serialize(gameData)));
            }

            if (MobilePrefs.Instance.IsUserRegistered) {
                List<ActionData> history = new List<ActionData>();
                // Registered players resend the full persisted history, each entry with its time
                // made relative, together with stats.
                foreach (ActionData item in MobilePrefs.Instance.LocalHistory) {
                    history.Add(cloneAndUpdateAction(item));
                }

                paramList.Add(new HttpManager.HttpRequestParam("history", Json.Serialize(history)));
                paramList.Add(new HttpManager.HttpRequestParam("stats", Json.Serialize(GameManager.Instance.Stats)));
            } else {
                // A register request does not carry the history. Non-analytics ids are noted so
                // that a valid register answer deletes them, while analytics events stay in the
                // history.
                foreach (ActionData item in MobilePrefs.Instance.LocalHistory) {
                    if (item.action != Constants.ACTION_ANALYTICS_EVENT)
                        unregisteredLocalQueue.Add(item.id);
                }
            }

            paramList.Add(new HttpManager.HttpRequestParam("levels", getLevelDataJson()));
            paramList.Add(new HttpManager.HttpRequestParam("language", GameUtils.GetLanguage().ToString()));

            HttpManager.Instance.SendRequest(Sprintf.s("%s%s", Config.APP_URL, "synchronize.php"), syncCallback, TIMEOUT, paramList);
        }

        // Restarts the retry countdown. A valid answer in syncCallback sets it to -1.
        nextSyncDelay = SYNC_DELAY;
    }

    public void Synchronize()
    {
        Utils.DebugLog("ConnectionManager.Synchronize()");
        // Forces the unsynchronized state and sends at once, without checking
        // synchronizationInProgress.
        forceSync();
        synchronize(null);
    }

    protected void removeLocalHistoryId(long itemId)
    {
        List<ActionData> list = MobilePrefs.Instance.LocalHistory;

        for (int i = 0; i < list.Count; i++) {
            ActionData data = list[i];
            if (data.id == itemId) {
                list.RemoveAt(i);
                // Stepping i back re-examines the same index after RemoveAt, so consecutive
                // entries with the id are all removed.
                i--;
            }
        }

        // Assigned back so the MobilePrefs setter runs.
        MobilePrefs.Instance.LocalHistory = list;
    }

    protected void removeQueueId(long itemId)
    {
        for (int i = 0; i < actionQueue.Count; i++) {
            QueueItem item = actionQueue[i];
            if (item.data.id == itemId) {
                actionQueue.RemoveAt(i);
                i--;
            }
        }
    }

    void syncCallbackPing(HttpManager.HttpRequestResult result)
    {
        synchronizationInProgress = false;

        if (result.resultType == HttpManager.HttpRequestResultType.Error
            || result.resultType == HttpManager.HttpRequestResultType.Timeout)
        {
            // A transport failure leaves hasSynchronizeFailed set, so the next attempt after the
            // countdown pings again.
            return;
        }

        hasSynchronizeFailed = false;
        nextSyncDelay = 0;
    }

    void syncCallback(HttpManager.HttpRequestResult result) {
        synchronizationInProgress = false;

        if (result.resultType == HttpManager.HttpRequestResultType.Error
            || result.resultType == HttpManager.HttpRequestResultType.Timeout)
        {
            // The countdown started by synchronize keeps running, so a ping follows about 30
            // seconds later.
            hasSynchronizeFailed = true;
            return;
        }

        try {
            Utils.DebugLog(result.text);

            object deserialized = Json.Deserialize(result.text);
            SyncResult syncResult = SyncResult.Deserialize(deserialized);

            // Session values are taken before the result code is checked, so even a failing answer
            // updates them.
            sessionId = syncResult.sessionId;
            gameDataSessionId = syncResult.gameSessionId;
            serverParams = syncResult.serverParams;

            if (syncResult.localHistory != null) {
                // Ids the server reports leave both the history and the queue, whatever the result
                // code.
                foreach (long id in syncResult.localHistory) {
                    removeLocalHistoryId(id);
                    removeQueueId(id);
                }
            }

            if (syncResult.result != Constants.RESULT_OK)
            {
                if (syncResult.result == Constants.RESULT_NOT_REGISTERED)
                {
                    Utils.DebugLog("Not registered; register");
                    // Clearing the registration flag and forcing a sync makes the next attempt a
                    // register request.
                    MobilePrefs.Instance.IsUserRegistered = false;
                    forceSync();
                    return;
                }

                // Other codes land in the catch, which only logs. The client stays unsynchronized
                // and retries when the 30-second countdown ends.
                throw new Exception("Invalid result code");
            }

            if (syncResult.friends != null && syncResult.friends.Count > 0) {
                GameManager.Instance.Friends = syncResult.friends;
            }

            if (syncResult.messages != null && syncResult.messages.Count > 0) {
                GameManager.Instance.Messages = syncResult.messages;
            }

            if (syncResult.levels != null && syncResult.levels.Count > 0) {
                foreach (Constants.LevelUpdate update in syncResult.levels) {
                    Utils.DebugLog(Json.Serialize(update));
                    GameUtils.AddUpdatedLevel(update);
                }
            }

            // New levels are announced only when the server value differs from the stored one and
            // is above the highest local level.
            if (syncResult.highestLevelId != MobilePrefs.Instance.HighestLevelId
                && syncResult.highestLevelId > GameUtils.GetHighestLevel().id)
            {
                MobilePrefs.Instance.HighestLevelId = syncResult.highestLevelId;
                EventManager.Instance.QueueEvent(new WindowEvent("NewLevelsAvailable", "Show"));
                EventManager.Instance.QueueEvent(new ValueUpdateEvent(ValueUpdateEvent.MAP, true));
            }

            // Only valid data for a real user completes the sync. Otherwise the client stays
            // unsynchronized and the countdown retries.
            if (syncResult.data.isValid && syncResult.data.userId != Constants.USER_NONE) {
                syncResult.data.lastLifeTime = Utils.TsToAbsolute(syncResult.data.lastLifeTime);
                syncResult.data.lastLifeTimeFb = Utils.TsToAbsolute(syncResult.data.lastLifeTimeFb);

                GameManager.Instance.Init(syncResult.data);

                // -1 stops the countdown. If the client stays unsynchronized below, Update finds
                // the delay at or below zero and syncs again on the next frame.
                nextSyncDelay = -1;

                if (!MobilePrefs.Instance.IsUserRegistered) {
                    MobilePrefs.Instance.AuthHash = syncResult.data.authHash;
                    MobilePrefs.Instance.UserId = syncResult.data.userId;
                    MobilePrefs.Instance.IsUserRegistered = true;
                }

                MobilePrefs.Instance.GameDataString = Json.Serialize(syncResult.data);
                GameManager.Instance.CheckSectionUnlock();
                EventManager.Instance.QueueEvent(new ValueUpdateEvent(ValueUpdateEvent.ALL, true));

                // Registration succeeded, so the history ids noted for the register request are
                // dropped.
                foreach (int id in unregisteredLocalQueue) {
                    removeLocalHistoryId(id);
                    removeQueueId(id);
                }

                unregisteredLocalQueue = new List<long>();

                // Leftover actions mean the server has not seen everything. The queue is dropped
                // and the state stays unsynchronized, so the next sync resends the persisted
                // history.
                if (actionQueue.Count > 0 || MobilePrefs.Instance.LocalHistory.Count > 0) {
                    Utils.DebugLog("Syncing again");

                    actionQueue = new List<QueueItem>();
                }
                else
                {
                    Utils.DebugLog("Is synchronized");
                    updateSynchronization(true);

                    // The first message refresh is scheduled 600 seconds after becoming
                    // synchronized.
                    nextMessagesTime = Utils.GetUnixTimestamp() + MESSAGES_DELAY;
                }
            }
        }
        catch (Exception ex) {
            // Parse and result failures are only logged, and the state stays unsynchronized.
            Utils.DebugLog(ex.Message);
            Utils.DebugLog(ex.StackTrace);
        }
    }

    public void ClearHistory(bool regenerateDeviceHash)
    {
        Utils.DebugLog("ConnectionManager.ClearHistory()");

        MobilePrefs.Instance.LocalHistory = new List<ActionData>();
        actionQueue = new List<QueueItem>();

        if (regenerateDeviceHash)
        {
            MobilePrefs.Instance.GenerateDeviceHash();
            // With the counter at 1, the next addAction assigns id 2.
            MobilePrefs.Instance.LastLocalHistoryId = 1;
        }
    }
}
