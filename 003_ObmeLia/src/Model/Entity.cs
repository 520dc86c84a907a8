/*
 * Base for model objects that raise PropertyChanged, with the property name taken from the calling
 * member when none is passed.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ObmeLia.Model;

public abstract class Entity : INotifyPropertyChanged
{
    private string offset = string.Empty;

    public event PropertyChangedEventHandler? PropertyChanged;

    internal string Offset
    {
        get => this.offset;
        set
        {
            this.offset = value;
            // Reported as Offset through CallerMemberName.
            OnPropertyChanged();
        }
    }

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
