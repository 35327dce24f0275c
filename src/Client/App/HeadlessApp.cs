/*
 * Runs the business logic without a UI. Run starts a client install on its own long-running thread
 * and then starts the logic without waiting. RunUntilExit skips the install, starts the logic and
 * blocks until its thread ends.
 */
using Shared.Client.Logic;
using Shared.Service.Interfaces;
using Shared.Utility.Thread;

namespace Shared.Client.App
{
    public class HeadlessApp : ApplicationContext
    {
        protected HeadlessApp(LogicFactory logicFactory) : base(logicFactory, false)
        {
        }

        public void Run()
        {
            LongThread.Run(InstallClientAsync, "headless app async install");
            StartBusinessLogic();
        }

        public void RunUntilExit()
        {
            StartBusinessLogic();
            WaitForBusinessLogicThread();
        }

        /// <summary>
        /// Runs on the separate install thread; the base version does nothing, so subclasses
        /// override it to install.
        /// </summary>
        protected virtual void InstallClientAsync()
        {
            //DO NOTHING
        }
    }
}
