using System.Drawing;

namespace TRfemGH
{
    /// <summary>
    /// Reads the components' icons from the plug-in's embedded resources.
    /// </summary>
    public static class Trinf
    {
        /// <summary>
        /// Returns the embedded resource name.png; when scale is true, scaled to width by height,
        /// where -1 stands for 24 pixels.
        /// </summary>
        public static Bitmap GetIcon(string name, bool scale = false, int width = -1, int height = -1)
        {
            // The stream stays open, since a bitmap reads from its stream for as long as it lives.
            var icon = new Bitmap(typeof(Trinf).Assembly.GetManifestResourceStream(name + ".png"));
            if (!scale) return icon;
            return new Bitmap(icon, width == -1 ? 24 : width, height == -1 ? 24 : height);
        }
    }
}
