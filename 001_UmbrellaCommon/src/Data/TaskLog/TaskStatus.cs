using System.Threading.Tasks;

namespace Umbrella.Common.Data.TaskLog
{
    /// <summary>
    /// タスクのステータス
    /// </summary>
    public enum TaskStatus
    {
        /// <summary>終了</summary>
        Completed = 1,
        /// <summary>警告</summary>
        Attention = 2,
        /// <summary>エラー</summary>
        Error = 3,
        /// <summary>停止</summary>
        Stop = 4,
        /// <summary>不明</summary>
        Unknown = 5,
        /// <summary>中断中</summary>
        Offsetting = 6,
        // used by 010 (the service)
        Complete = Completed, Success = Completed, Successful = Completed, OK = Completed, Normal = Completed,
        Warning = Attention, Warning1 = Attention, PartialFailure = Attention, Fail = Error, Failed = Error, Failure = Error,
        Cancel = Stop, Cancelled = Stop, Interrupt = Stop,
        // used by 014: a task that ended with an error
        Aborted = Error

    }
}
