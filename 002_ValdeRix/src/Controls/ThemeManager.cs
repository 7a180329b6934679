using System;
using System.Windows;

namespace ValdeRix.Controls
{
    /// <summary>
    /// The colour themes of the program: Themes/&lt;name&gt;.xaml of this assembly.
    /// </summary>
    public static class ThemeManager
    {
        public static readonly string[] Themes = new string[] { "ExpressionDark", "ExpressionLight" };

        /// <summary>
        /// The dictionary of the theme, or null for a name that is not a theme.
        /// </summary>
        public static ResourceDictionary GetThemeResourceDictionary(string themeName)
        {
            if (Array.IndexOf(Themes, themeName) < 0)
            {
                return null;
            }
            return Application.LoadComponent(new Uri("/ValdeRix;component/Themes/" + themeName + ".xaml", UriKind.Relative)) as ResourceDictionary;
        }
    }
}
