/*
 * Holds one attached process with its main module, handle, module base address and size, all
 * settable only within this assembly.
 */
using System;
using System.Diagnostics;

namespace AnstossTrainer.Shared
{
    public class MemProcess
    {
        public MemProcess()
        {
        }

        public Process Process { get; internal set; }

        public ProcessModule MainModule { get; internal set; }

        internal IntPtr Handle { get; set; }

        internal IntPtr ModuleBaseAddress { get; set; }

        internal uint ModuleSize { get; set; }
    }
}
