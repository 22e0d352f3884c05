/*
 * Base for quest blocks. Init stores the quest id before calling OnInit, so events sent later
 * carry it. Pause, Reset and Load forward to protected hooks that, like Start and End, do nothing
 * unless overridden.
 */
using System.Xml.Serialization;

using UnityEngine;

public class LogicBlock
{
    protected string questId;

    public LogicBlock()
    {
    }

    public void Init(string questId)
    {
        this.questId = questId;
        OnInit(questId);
    }

    public void Pause()
    {
        OnPause();
    }

    public void Reset()
    {
        OnReset();
    }

    public void Load()
    {
        OnLoad();
    }

    public virtual void Start()
    {
    }

    public virtual void End()
    {
    }

    protected virtual void OnInit(string questId)
    {
    }

    protected virtual void OnPause()
    {
    }

    protected virtual void OnReset()
    {
    }

    protected virtual void OnLoad()
    {
    }
}
