using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    public static class VisualExtensions
    {
        /// <summary>
        /// The visual parent, its parent and so on up to the root.
        /// </summary>
        public static IEnumerable<DependencyObject> VisualAncestors(this DependencyObject element)
        {
            for (var parent = VisualTreeHelper.GetParent(element); parent != null; parent = VisualTreeHelper.GetParent(parent))
                yield return parent;
        }

        /// <summary>
        /// Every visual descendant, depth first, including those inside templates.
        /// </summary>
        public static IEnumerable<DependencyObject> VisualChildren(this DependencyObject element)
        {
            int count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                yield return child;
                foreach (var descendant in child.VisualChildren())
                    yield return descendant;
            }
        }

        public static IntPtr GetHandle(this Window window)
        {
            return new WindowInteropHelper(window).Handle;
        }

        /// <summary>
        /// Device pixels per WPF unit on the visual's screen; 1 while the visual is not shown.
        /// </summary>
        public static void GetScreenDPIScale(this Visual visual, out double scaleX, out double scaleY)
        {
            scaleX = scaleY = 1.0;
            var source = PresentationSource.FromVisual(visual);
            if (source != null && source.CompositionTarget != null)
            {
                scaleX = source.CompositionTarget.TransformToDevice.M11;
                scaleY = source.CompositionTarget.TransformToDevice.M22;
            }
        }
    }
}
