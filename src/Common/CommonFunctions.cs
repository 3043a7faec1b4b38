using System;
using System.Windows;
using System.Windows.Threading;

namespace _4gCellularControl.Common
{
    /// <summary>
    /// A static class containing common helper functions and an extension method.
    /// </summary>
    public static class CommonFunctions
    {
        /// <summary>
        /// An empty delegate used to force render on dispatcher.
        /// </summary>
        private static Action EmptyDelegate = delegate () { };

        /// <summary>
        /// Forces a UIElement to render by invoking an empty delegate at render priority.
        /// </summary>
        /// <param name="uiElement">The UIElement to render.</param>
        public static void Refresh(this UIElement uiElement)
        {
            // Invoke blocks until the dispatcher has run every queued item at Render priority or
            // higher, so pending layout and drawing finish before the call returns. It must run on
            // a thread that can wait on the element's dispatcher.
            uiElement.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
        }
    }
}
