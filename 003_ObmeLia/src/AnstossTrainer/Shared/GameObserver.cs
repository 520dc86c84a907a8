/*
 * Polls for the game once a second on the calling thread until the subclass reports shutdown. Each
 * pass keeps or re-finds an attached process in gameProcess, then tells the subclass to update
 * from it or clear its state. Subclasses supply the candidates, the attach test and both actions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace AnstossTrainer.Shared
{
    public abstract class GameObserver
    {
        protected Process gameProcess;

        protected abstract bool ShutDownRequested { get; }

        internal abstract IEnumerable<Process> GetGameCandidates();

        protected abstract bool TryAttach(Process candidate);

        protected abstract void UpdateGameProcess();

        protected abstract void ClearGameProcess();

        internal void Observe()
        {
            try
            {
                while (!ShutDownRequested)
                {
                    FindGame();
                    if (gameProcess != null)
                        UpdateGameProcess();
                    else
                        ClearGameProcess();
                    // One-second pause between passes, so polling stays cheap.
                    Thread.Sleep(1000);
                }
            }
            catch (Exception e)
            {
                // Any exception ends the loop for good: after logging, Observe returns and no more
                // polling happens.
                Logger.Error("Exception in Observe()", e);
            }
        }

        protected void FindGame()
        {
            // A running attached process is kept. Candidates are only tried when none is attached
            // or it has exited; an exited one is dropped, so Observe clears it when no other is
            // found.
            if (gameProcess != null && !gameProcess.HasExited)
                return;
            gameProcess = null;
            foreach (var candidate in GetGameCandidates())
            {
                if (TryAttach(candidate))
                {
                    gameProcess = candidate;
                    return;
                }
            }
        }

        /// <summary>
        /// Runs one view update so that its failure is only logged as a warning and does not reach
        /// Observe's catch, which would stop polling.
        /// </summary>
        protected void RefreshView(string viewName, Action action)
        {
            try
            {
                action.Invoke();
            }
            catch (Exception e)
            {
                Logger.Warn(viewName + " konnte nicht aktualisiert werden", e);
            }
        }
    }
}
