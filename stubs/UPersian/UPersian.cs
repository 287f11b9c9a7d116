// Stand-in for the UPersian plug-in (not available here): right-to-left text components and helpers.
using System;

namespace UPersian.Components
{
    /// <summary>A text component for right-to-left text; here it is a plain Text.</summary>
    public class RtlText : UnityEngine.UI.Text
    {
    }
}

namespace UPersian.Utils
{
    public static class UPersianUtils
    {
        /// <summary>
        /// Returns the text unchanged, in its logical order: the plug-in reshapes and reverses
        /// Persian for the engine's renderer, but the terminal lays Persian out itself.
        /// </summary>
        public static string RtlFix(string s) => s;
    }
}
