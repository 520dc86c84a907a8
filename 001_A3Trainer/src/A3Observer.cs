using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using AnstossTrainer.Shared;
using A3_Trainer.Controller;

namespace A3_Trainer {
/// <summary>
/// Finds Anstoss 3 by its process name, attaches when the build is supported and tells the window;
/// the window's methods run on its UI thread.
/// </summary>
sealed class A3Observer : GameObserver {
    /// <summary>
    /// Not known from the code: the game's process name (the executable's name without ".exe");
    /// the game stand-in runs under this name.
    /// </summary>
    internal const string ProcessName = "Anstoss3";

    private readonly MainWindow window;
    private readonly ProcessMemory memory;
    private readonly A3Game game;
    /// <summary>
    /// Whether a game is attached; trying another candidate detaches the memory, so this, not
    /// the memory, tells ClearGameProcess that the game was lost.
    /// </summary>
    private bool attached;

    internal A3Observer(MainWindow window, ProcessMemory memory, A3Game game) {
        this.window = window;
        this.memory = memory;
        this.game = game;
    }

    protected override bool ShutDownRequested { get { return this.window.ShutDown; } }

    internal override IEnumerable<Process> GetGameCandidates() { return Process.GetProcessesByName(ProcessName); }

    protected override bool TryAttach(Process candidate) {
        if (!this.memory.Attach(candidate)) return false;
        if (this.game.IsSupportedBuild()) {
            Logger.Info("Anstoss 3 gefunden (Prozess " + candidate.Id + ")");
            this.attached = true;
            this.OnUiThread(this.window.OnGameAttached);
            return true;
        }
        // Another build or no game loaded yet: the markers don't match, so the window keeps
        // waiting and says why.
        this.memory.Detach();
        this.OnUiThread(delegate {
            this.window.ShowStatus("Anstoss 3 läuft, aber diese Version wird nicht unterstützt\noder es ist noch kein Spielstand geladen.\n\nUnterstützt wird Version 1.40.");
        });
        return false;
    }

    protected override void UpdateGameProcess() { }

    /// <summary>Runs every pass without a game; only the first after a loss tells the window.</summary>
    protected override void ClearGameProcess() {
        if (!this.attached) return;
        this.attached = false;
        Logger.Info("Anstoss 3 wurde beendet");
        this.memory.Detach();
        this.OnUiThread(this.window.OnGameLost);
    }

    private void OnUiThread(Action action) {
        if (this.window.ShutDown) return;
        this.window.BeginInvoke((MethodInvoker)delegate { action(); });
    }
}
}
