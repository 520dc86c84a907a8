/*
 * Appends timestamped, level-tagged lines to trainer.log in a per-user folder named from the
 * assembly's product attribute. Every level method funnels into Write, which builds the whole line
 * first and then appends it under a shared lock; failures to write are swallowed.
 */
using System;
using System.IO;
using System.Reflection;

namespace AnstossTrainer.Shared
{
    /// <summary>
    /// Appends to a log file in the per-user folder named after the trainer's product
    /// (%LOCALAPPDATA%\&lt;Produkt&gt;), which the About dialog links to. Logging never throws.
    /// </summary>
    internal static class Logger
    {
        /// <summary>
        /// Shared by all writers so that appends from different threads never interleave within the
        /// file.
        /// </summary>
        private static readonly object writeLock = new object();

        internal static readonly string LogFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Product());

        internal static void Debug(string message) { Write(LogLevel.Debug, message, null); }

        internal static void Info(string message) { Write(LogLevel.Info, message, null); }

        internal static void Warn(string message) { Write(LogLevel.Warn, message, null); }

        internal static void Warn(string message, Exception e) { Write(LogLevel.Warn, message, e); }

        internal static void Error(string message, Exception e) { Write(LogLevel.Error, message, e); }

        private static string Product()
        {
            var product = (AssemblyProductAttribute)Attribute.GetCustomAttribute(typeof(Logger).Assembly, typeof(AssemblyProductAttribute));
            // Falls back to the assembly's simple name when no product attribute is set.
            return product != null ? product.Product : typeof(Logger).Assembly.GetName().Name;
        }

        private static void Write(LogLevel level, string message, Exception e)
        {
            // A Warn with an exception yields the "WARN message" line followed by the exception's
            // full text on the next lines.
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + level.ToString().ToUpperInvariant() + " " + message
                + (e == null ? "" : Environment.NewLine + e) + Environment.NewLine;
            try
            {
                lock (writeLock)
                {
                    // Runs on every write so a folder deleted while running is recreated; it does
                    // nothing if the folder exists.
                    Directory.CreateDirectory(LogFolder);
                    File.AppendAllText(Path.Combine(LogFolder, "trainer.log"), line);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                // A log that can't be written must not stop the trainer.
            }
        }
    }
}
