/*
 * Serves as the base for objects that view one region of a SaveGameFile at Address. Each read or
 * write helper adds a field offset to Address and forwards the call to the file. Each setter then
 * raises PropertyChanged with the name it is given, so listeners see the change. Derived classes
 * supply the offsets and property names, and the range and length checks here throw
 * ArgumentException with German messages.
 */
using ObmeLia.Controller;
using System;
using System.ComponentModel;

namespace ObmeLia.Model
{
    public abstract class SaveGameEntry : INotifyPropertyChanged
    {
        internal SaveGameEntry(SaveGameFile file, uint address)
        {
            File = file;
            Address = address;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        internal SaveGameFile File { get; }

        /// <summary>
        /// Browsable(false) hides Address from property browsers such as PropertyGrid while keeping
        /// it public.
        /// </summary>
        [Browsable(false)]
        public uint Address { get; }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #region getter/setter helper

        internal byte B(uint offset)
        {
            return File.ReadByte(Address + offset);
        }
        internal ushort U16(uint offset)
        {
            return File.ReadUInt16(Address + offset);
        }
        internal short I16(uint offset)
        {
            return File.ReadInt16(Address + offset);
        }
        internal int I32(uint offset)
        {
            return File.ReadInt32(Address + offset);
        }
        internal uint U32(uint offset)
        {
            return File.ReadUInt32(Address + offset);
        }
        internal string Text(uint offset, int length)
        {
            return File.ReadString(Address + offset, length);
        }

        /// <summary>
        /// Each setter writes first and notifies afterwards, so a write that throws raises no
        /// PropertyChanged.
        /// </summary>
        internal void SetB(uint offset, byte value, string name)
        {
            File.WriteByte(Address + offset, value);
            OnPropertyChanged(name);
        }
        internal void SetU16(uint offset, ushort value, string name)
        {
            File.WriteUInt16(Address + offset, value);
            OnPropertyChanged(name);
        }
        internal void SetI16(uint offset, short value, string name)
        {
            File.WriteInt16(Address + offset, value);
            OnPropertyChanged(name);
        }
        internal void SetI32(uint offset, int value, string name)
        {
            File.WriteInt32(Address + offset, value);
            OnPropertyChanged(name);
        }
        internal void SetU32(uint offset, uint value, string name)
        {
            File.WriteUInt32(Address + offset, value);
            OnPropertyChanged(name);
        }
        internal void SetText(uint offset, string value, int maxLength, string name)
        {
            // Null becomes empty and surrounding whitespace is trimmed before the length check, so
            // "  abc  " passes with maxLength 3.
            value = (value ?? String.Empty).Trim();
            if (value.Length > maxLength)
            {
                throw new ArgumentException(String.Format("Höchstens {0} Zeichen.", maxLength));
            }
            // The width passed to WriteString is one more than the longest accepted text, for
            // example 15 for maxLength 14.
            File.WriteString(Address + offset, value, maxLength + 1);
            OnPropertyChanged(name);
        }
        /// <summary>
        /// Both bounds are inclusive: Check(99, 1, 99) passes, while Check(0, 1, 99) throws.
        /// </summary>
        internal static void Check(int value, int min, int max)
        {
            if (value < min || value > max)
            {
                throw new ArgumentException(
                    String.Format("Erlaubt sind Werte von {0} bis {1}.", min, max)
                );
            }
        }

        #endregion
    }
}
