using System.Drawing;
using System.Resources;

namespace ObmeLia.Properties
{
    /// <summary>The images of Resources.resx (ObmeLia.Properties.Resources.resources).</summary>
    internal static class Resources
    {
        private static readonly ResourceManager Manager = new ResourceManager("ObmeLia.Properties.Resources", typeof(Resources).Assembly);

        /// <summary>Background of the tab pages; a blank placeholder.</summary>
        internal static Bitmap TabControl
        {
            get { return (Bitmap)Manager.GetObject("TabControl"); }
        }

        /// <summary>The logo of the Über dialog; a fresh copy on every read, as the dialog disposes it.</summary>
        internal static Bitmap Trainer_Logo
        {
            get { return (Bitmap)Manager.GetObject("Trainer_Logo"); }
        }
    }
}
