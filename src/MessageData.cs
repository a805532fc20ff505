/*
 * Parses message records sent by the server from JSON dictionaries, one at a time or as a list.
 * Missing keys fall back to field defaults, and failures are logged instead of thrown.
 */
using System;
using System.Collections.Generic;

public class MessageData
{
    public int messageId;
    public long senderId;
    public string senderFbUid;
    public string senderName;
    public int type;
    public int param;

    public static MessageData Deserialize(object val) {
        MessageData data = new MessageData();

        try {
            // A value that is not a dictionary throws here, is logged, and yields a record with
            // default values.
            Dictionary<string, object> dict = (Dictionary<string, object>)val;

            data.messageId = Json.Deserializer.SafeInt(dict, "messageId", data.messageId);
            data.senderId = Json.Deserializer.SafeLong(dict, "senderId", data.senderId);
            data.senderFbUid = Json.Deserializer.SafeString(dict, "senderFbUid", data.senderFbUid);
            data.senderName = Json.Deserializer.SafeString(dict, "senderName", data.senderName);
            data.type = Json.Deserializer.SafeInt(dict, "type", data.type);
            data.param = Json.Deserializer.SafeInt(dict, "param", data.param);
        } catch (Exception ex) {
            Utils.DebugException(ex);
        }

        return data;
    }

    public static List<MessageData> DeserializeList(object val) {
        List<MessageData> ret = new List<MessageData>();

        try {
            // Rows keep their input order. Because Deserialize handles its own errors, this catch
            // fires only when the value is not a list.
            List<object> list = (List<object>) val;

            foreach (object row in list) {
                ret.Add(Deserialize(row));
            }
        } catch (Exception ex) {
            Utils.DebugException(ex);
        }

        return ret;
    }
}
