using System;
using Shared.Client.Logic;
using Shared.Utility.Thread;

namespace Shared.Client.App
{
    /// <summary>
    /// Owns the process's business logic and the thread its loop runs on. With waitForReady
    /// false the logic signs in at once instead of waiting for an interface's ready event.
    /// </summary>
    public abstract class ApplicationContext : IDisposable
    {
        private readonly BusinessLogic _businessLogic;
        private LongThreadHandle _businessLogicThread;

        protected ApplicationContext(LogicFactory logicFactory, bool waitForReady)
        {
            _businessLogic = logicFactory.CreateBusinessLogic(waitForReady);
        }

        /// <summary>
        /// Starts the loop on its own thread and returns.
        /// </summary>
        protected void StartBusinessLogic()
        {
            _businessLogicThread = LongThread.Run(_businessLogic.Start, "business logic");
        }

        /// <summary>
        /// Ends the loop after its current pass.
        /// </summary>
        protected void ShutdownBusinessLogic()
        {
            _businessLogic.Shutdown();
        }

        /// <summary>
        /// Blocks until the loop's thread has ended; returns at once if it was never started.
        /// </summary>
        protected void WaitForBusinessLogicThread()
        {
            _businessLogicThread?.Wait();
        }

        public virtual void Dispose()
        {
            _businessLogic.Dispose();
        }
    }
}
