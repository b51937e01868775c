using System.Threading;

namespace X_Tagger
{
    static class Program
    {
        /// <summary>
        /// The watcher starts watching when it is created; the process then runs until it is
        /// closed.
        /// </summary>
        static void Main()
        {
            using (new EchelonSystemWatcher())
            {
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
