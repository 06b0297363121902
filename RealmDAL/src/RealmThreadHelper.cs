/*
 * Remembers one thread id so code can test whether it runs on that thread.
 */
using System.Threading;
using Realms;

namespace RealmDAL
{
    public static class RealmThreadHelper
    {
        public static int MainThreadId { get; private set; }

        public static void Initialize(int mainThreadId)
        {
            MainThreadId = mainThreadId;
        }

        /// <summary>
        /// Until Initialize runs, MainThreadId is 0.
        /// </summary>
        public static bool IsOnMainThread
        {
            get
            {
                return Thread.CurrentThread.ManagedThreadId == MainThreadId;
            }
        }
    }
}
