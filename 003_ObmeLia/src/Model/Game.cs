/*
 * Holds the game's process and whether it runs, notifying bound views whenever IsRunning is set.
 */
using System.Diagnostics;

namespace ObmeLia.Model;

internal class Game : Entity
{
    private bool running;

    public Process? Process { get; set; }

    internal bool IsRunning
    {
        get => this.running;

        set
        {
            this.running = value;
            OnPropertyChanged();
        }
    }
}
