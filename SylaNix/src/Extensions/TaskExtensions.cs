/*
 * Extension helpers that block the calling thread until a task completes, awaiting it on a
 * thread-pool thread through Task.Run.
 */
using System;
using System.Threading.Tasks;

namespace SylaNix.Extensions {
    public static class TaskExtensions {
        public static void RunAsync(this Task me) {
        }

        public static void RunSync(this Func<Task> func) {
            Task.Run(async () => {
                await func();
            }).Wait();
        }

        /// <summary>
        /// The task passed in is already created, so this only waits for it and does not start it.
        /// </summary>
        public static void RunSync(this Task task) {
            Task.Run(async () => {
                await task;
            }).Wait();
        }

        /// <summary>
        /// Result blocks like Wait and rethrows a failure wrapped in an AggregateException.
        /// </summary>
        public static T RunSync<T>(this Task<T> task) {
            return Task.Run(async () => {
                return await task;
            }).Result;
        }
    }
}
