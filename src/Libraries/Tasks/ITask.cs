/*
 * Describes a unit of work with a Duration, a ContinueOnFailure flag and an IsRunning state,
 * started with RunAsync and stopped with CancelAsync. ITaskQueueService accepts these through
 * AddTask.
 */
using CalmeRel.Libraries.Models;
using CalmeRel.Models;
using CalmeRel.Models.API;
using CalmeRel.Services;
using System;
using System.Threading.Tasks;

namespace CalmeRel.Libraries.Tasks
{
    public interface ITask
    {
        TimeSpan Duration { get; }
        bool ContinueOnFailure { get; }
        bool IsRunning { get; }
        Task RunAsync();
        Task CancelAsync();
    }
}
