/*
 * Holds the state of one task. Its status moves Idle, Listening, Active, Closed, driven by
 * TaskSystem through the internal methods. It also keeps the set of trigger names already
 * satisfied for this task, and whether the task ever reached Active.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MS.Taskit
{
    public enum TaskStatus
    {
        Idle,
        Listening,
        Active,
        Closed,
    }
    /// <summary>
    /// 任务 = 所有触发器
    /// </summary>
    public class Task

    {
        /// <summary>
        /// Set by Active() and never cleared, so it stays true after Close(); IsTaskCompleted uses
        /// it to tell a task closed after activation from one closed straight from Idle or
        /// Listening.
        /// </summary>
        bool _isEverActive;
        public Task(int taskID)
        {
            _taskID = taskID;
            _status = TaskStatus.Idle;
        }

        /// <summary>
        /// Trigger names that count as satisfied for this task; being a set, repeated activations
        /// of the same name add nothing.
        /// </summary>
        HashSet<string> _activeTriggers = new HashSet<string>();
       
        public bool IsTriggerActive(string triggerName)
        {
            return _activeTriggers.Contains(triggerName);
        }

        int _taskID;

       
        TaskStatus _status;
        public TaskStatus status { get { return _status; } private set { _status = value; } }
        internal bool isEverActive { get { return _isEverActive; } }
        internal void Listen()
        {
            status = TaskStatus.Listening;
        }

        internal void Active()
        {
            status = TaskStatus.Active;
            _isEverActive = true;
        }
        internal void Close()
        {
            status = TaskStatus.Closed;
        }

        /// <summary>
        /// Adding a name already present or removing one that is absent changes nothing.
        /// </summary>
        internal void SetTriggerActive(string triggerName, bool active)
        {
            if(active)
            {
                _activeTriggers.Add(triggerName);
            }
            else
            {
                _activeTriggers.Remove(triggerName);
            }
        }
    }
}
