using System.Windows;
using System.Windows.Media;

namespace Toolbox
{
    public static class Utils
    {
        /// <summary>
        /// The DPI of the visual in X and Y, from its presentation source's device transform; 96
        /// each while the visual has no presentation source.
        /// </summary>
        public static Point GetDPI(Visual visual)
        {
            PresentationSource source = PresentationSource.FromVisual(visual);
            if (source == null || source.CompositionTarget == null)
            {
                return new Point(96, 96);
            }

            Matrix toDevice = source.CompositionTarget.TransformToDevice;
            return new Point(96 * toDevice.M11, 96 * toDevice.M22);
        }
    }
}
