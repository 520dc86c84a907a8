using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ObmeLia.Model;
using AnstossTrainer.Shared;

namespace ObmeLia.Controller
{
    /// <summary>
    /// Watches for the game under the process names of its builds, attaches to it and keeps the
    /// Trainer's game state and trainer menu up to date; clears both when the game ends.
    /// </summary>
    public class ProcessController : GameObserver
    {
        /// <summary>The exe names of GameBuild: anstoss2.exe (Original), run.exe (GOG, CD 2007), verl.exe.</summary>
        private static readonly string[] ProcessNames = { "anstoss2", "run", "verl" };

        private readonly Trainer trainer;

        /// <summary>Processes that are no game or an unsupported build; they are not tried again.</summary>
        private readonly HashSet<int> rejected = new HashSet<int>();

        private List<string> shownTrainers = new List<string>();

        public ProcessController(Trainer trainer)
        {
            this.trainer = trainer;
        }

        /// <summary>Whether the attached game is addressed like the GOG build.</summary>
        public bool IsGog { get; private set; }

        protected override bool ShutDownRequested
        {
            get { return trainer.ShutDown; }
        }

        internal override IEnumerable<Process> GetGameCandidates()
        {
            return ProcessNames.SelectMany(name => Process.GetProcessesByName(name)).Where(p => !rejected.Contains(p.Id)).ToList();
        }

        protected override bool TryAttach(Process candidate)
        {
            bool isGog;
            if (!trainer.Memory.AttachGame(candidate, out isGog))
            {
                rejected.Add(candidate.Id);
                return false;
            }
            IsGog = isGog;
            return true;
        }

        /// <summary>
        /// Sets the game state on the UI thread when the process is new, and the trainer menu
        /// whenever the active trainers differ from those shown.
        /// </summary>
        protected override void UpdateGameProcess()
        {
            List<KeyValuePair<int, Coach>> trainers = CoachController.GetActiveTrainers(trainer.Memory, IsGog, PlayerEnums.AddressType.OWN);
            List<string> names = trainers.Select(t => Trainer.TrainerName(t)).ToList();
            Process process = gameProcess;
            if (trainer.Anstoss.Process == process && names.SequenceEqual(shownTrainers))
                return;
            shownTrainers = names;
            RefreshView("Trainer", () => trainer.Invoke((Action)(() =>
            {
                trainer.Anstoss.Process = process;
                if (!trainer.Anstoss.IsRunning)
                    trainer.Anstoss.IsRunning = true;
                trainer.RefreshTrainerMenu(trainers);
            })));
        }

        protected override void ClearGameProcess()
        {
            if (trainer.Memory.mProc.Process != null)
            {
                trainer.Memory.Detach();
                trainer.Memory.Build = null;
            }
            if (trainer.Anstoss.Process == null && !trainer.Anstoss.IsRunning)
                return;
            shownTrainers = new List<string>();
            RefreshView("Trainer", () => trainer.Invoke((Action)(() =>
            {
                trainer.Anstoss.Process = null;
                trainer.Anstoss.IsRunning = false;
                trainer.RefreshTrainerMenu(new List<KeyValuePair<int, Coach>>());
            })));
        }
    }
}
