/*
 * Closes other tasks when a given task closes. AddCloseBy records, per closing task, the set of
 * tasks to close with it. Between StartListen and StopListen, each Closed event on the system's
 * event bus closes every recorded task. Each close emits its own Closed event, so closes chain
 * through further entries. Because CloseTask returns early on an already closed task, a cycle such
 * as 5→9→5 stops after one round.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MS.Taskit
{
    /// <summary>
    /// 任务关闭时，将另一个任务也关闭 （用于任务进分支之间的关闭）
    /// </summary>
    public class TaskCloseTree
    {
        private TaskSystem _system;
        public TaskCloseTree(TaskSystem system)
        {
            _system = system;
        }

        private Dictionary<int, HashSet<int>> _closeMap = new Dictionary<int, HashSet<int>>();

        /// <summary>
        /// 添加级联关闭依赖
        /// 当 执行任务<paramref name="postTaskID"/>结束时，将关闭任务<paramref name="taskID"/>
        /// </summary>
        /// <param name="taskID"></param>
        /// <param name="postTaskID"></param>
        public void AddCloseBy(int taskID, int postTaskID)
        {
            // Example: AddCloseBy(5, 9) stores 5 under key 9, so closing task 9 later closes task
            // 5.
            if (!_closeMap.ContainsKey(postTaskID))
            {
                _closeMap.Add(postTaskID, new HashSet<int>());
            }
            var closingSlibings = _closeMap[postTaskID];
            // Repeating the same pair leaves the set unchanged.
            if(closingSlibings.Contains(taskID))
            {
                return;
            }
            closingSlibings.Add(taskID);
        }

        public void StartListen()
        {
            _system.eventbus.On(TaskEventType.Closed, OnTaskClosed);
        }
        public void StopListen()
        {
            _system.eventbus.Off(TaskEventType.Closed, OnTaskClosed);
        }

        private void OnTaskClosed(TaskEvent eventData)
        { 
            int taskID = eventData.taskID;
            if(!_closeMap.ContainsKey(taskID))
            {
                return;
            }
            var depends = _closeMap[taskID];
            foreach(var d in depends)
            {
                // CloseTask emits Closed again, re-entering this handler for task d's own entries.
                eventData.system.CloseTask(d);
            }
        }
    }
}
