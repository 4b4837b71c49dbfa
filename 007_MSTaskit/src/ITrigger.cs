/*
 * Named condition the task system asks to watch one task.
 */
using UnityEngine;

namespace MS.Taskit
{
    public interface ITrigger
    {
        string name { get; }
        void OnBeginListen(TaskSystem.TriggerContext ctx);
    }
}
