/*
 * Looks up message data by messageTriggerId in a static database shared by all instances. The
 * first Awake loads it once from Database/Messages. Start then fills data, or logs an error if the
 * id is missing.
 */
using System.Collections.Generic;
using UnityEngine;

public class MessageTrigger : GameTrigger {
    public MetaType metaType;

    public string messageTriggerId;

    public StaticMessageData data;

    public static Dictionary<string, StaticMessageData> database;

    protected override void Awake() {
        base.Awake();

        if (database == null) {
            database = XMLUtils.LoadDatabase<StaticMessageData>("Database/Messages");
        }
    }

    protected virtual void Start() {
        if (!database.TryGetValue(messageTriggerId, out data)) {
            Debug.LogErrorFormat("MessageTrigger - no data found for messageTriggerId {0}", messageTriggerId);
            return;
        }
    }
}
