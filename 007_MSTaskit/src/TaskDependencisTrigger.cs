/*
 * The "dependencies" trigger is satisfied once all configured prerequisite tasks are Closed. The
 * constructor subscribes to Closed events, so it reacts from creation on. OnBeginListen records
 * each prerequisite that is still open. It keeps a map from prerequisite to its waiting tasks and
 * a count of open prerequisites per waiting task. Each Closed event decrements those counts. A
 * task whose count reaches zero gets this trigger activated through TaskSystem.ActiveTrigger.
 */
using System.Collections.Generic;
using MS.CommonUtils;
using UnityEngine;

namespace MS.Taskit
{
    public class TaskDependencisTrigger : ITrigger
    { 
        /// <summary>
        /// 标记该任务连接是通过关闭另一个任务开启的，默认连接都是自动开启，除非开启作用特别指定
        /// </summary>
        private const string NAME = "dependencies";
        public string name { get { return NAME; } }
        private TaskSystem _system;

        /// <summary>
        /// Task ID to its configured prerequisite task IDs.
        /// </summary>
        Dictionary<int, List<int>> _dependentTaskMap = new Dictionary<int, List<int>>();
        /// <summary>
        /// Prerequisite task ID to the tasks still waiting for it to close.
        /// </summary>
        Dictionary<int, HashSet<int>> _waitingDependentTaskes = new Dictionary<int, HashSet<int>>();
        /// <summary>
        /// Waiting task ID to how many of its prerequisites are still open; an entry exists only
        /// while that count is above zero.
        /// </summary>
        Dictionary<int, int> _unclosedDependentTaskCount = new Dictionary<int, int>();
        public TaskDependencisTrigger(TaskSystem system)
        {
            system.eventbus.On(TaskEventType.Closed, OnTaskClosed);
            _system = system;
        }

        /// <summary>
        /// 配置任务<paramref name="taskID"/>结束所需依赖的其他任务
        /// </summary>
        /// <param name="taskID"></param>
        /// <param name="dependentTaskIDs"></param>
        /// <returns></returns>
        public void ConfigDependencies(int taskID, int[] dependentTaskIDs)
        {
            // Dictionary.Add throws if the same task is configured twice.
            _dependentTaskMap.Add(taskID, new List<int>(dependentTaskIDs));
        }
       
        /// <summary>
        /// 倾听任务<paramref name="ctx.taskID"/>是否结束
        /// </summary>
        /// <param name="ctx.taskID"></param>
        /// <returns></returns>
        public void OnBeginListen(TaskSystem.TriggerContext ctx)
        {
            // A task with no configuration, or an empty list, passes at once.
            if (!_dependentTaskMap.ContainsKey(ctx.taskID))
            {
                ctx.Active();
                return;
            }
            var dependList = _dependentTaskMap[ctx.taskID];
            if(dependList.Count == 0)
            {
                ctx.Active();
                return;
            }

            int listenTaskID = ctx.taskID;
            bool allClosed = true;
            foreach (var dependID in dependList)
            {
                // GetTask creates an Idle entry for an unknown ID, so an unknown prerequisite
                // counts as open.
                var otherTask = ctx.system.GetTask(dependID);
                if(otherTask.status != TaskStatus.Closed)
                {
                    allClosed = false;
                    // Example: task 7 needs [3, 4], 3 is Closed and 4 is not. This leaves
                    // waiting[4] = {7} and count[7] = 1, and 7 stays unsatisfied until 4 closes.
                    if (!_waitingDependentTaskes.ContainsKey(dependID))
                    {
                        _waitingDependentTaskes.Add(dependID, new HashSet<int>());
                    }
                    _waitingDependentTaskes[dependID].Add(listenTaskID);
                    if (!_unclosedDependentTaskCount.ContainsKey(listenTaskID))
                    {
                        _unclosedDependentTaskCount.Add(listenTaskID, 0);
                    }
                    _unclosedDependentTaskCount[listenTaskID]++;
                   
                }
            }
            if (allClosed)
            {
                ctx.Active();
            }
        }

        private void OnTaskClosed(TaskEvent eventData)
        {
            int taskID = eventData.taskID;
            
            if(!_waitingDependentTaskes.ContainsKey(taskID))
            {
                return;
            }

            // Tasks whose count hits zero are collected first and activated after the loop.
            // ActiveTrigger can run further trigger and event code, and that code should not run
            // while the maps are being enumerated.
            List<int> waitings = ListPool<int>.Request();
            foreach (var waiting in _waitingDependentTaskes[taskID])
            {
                if (_unclosedDependentTaskCount.ContainsKey(waiting))
                {
                    _unclosedDependentTaskCount[waiting]--;
                    if(_unclosedDependentTaskCount[waiting] == 0)
                    {
                        _unclosedDependentTaskCount.Remove(waiting);
                        waitings.Add(waiting);
                    }
                }
            }
            _waitingDependentTaskes.Remove(taskID);
            // Also drops any open-prerequisite count held by the closed task itself.
            _unclosedDependentTaskCount.Remove(taskID);
            foreach(var waiting in waitings)
            {
                _system.ActiveTrigger(waiting, name);
            }
            ListPool<int>.Release(waitings);
        }
    }
}
