/*
 * Picks a light/dark order and passes both theme URIs to SwitchTheme in that order, returning the
 * dictionary it gives back. The flag comes from the system theme or from the application's current
 * merged dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using IxdaLia.Pure.Extensions;
using IxdaLia.Wpf.Atom.Utils;

namespace IxdaLia.Wpf.Core.Utils
{
    public static class WpfCoreUtils
    {
        public static ResourceDictionary RefreshTheme(bool followSystemTheme = true,
            string lightThemeUri = "pack://application:,,,/IxdaLia.Wpf.Core;component/Resources/LightTheme.xaml",
            string darkThemeUri = "pack://application:,,,/IxdaLia.Wpf.Core;component/Resources/DarkTheme.xaml")
        {
            var resourceDictionaries = Application.Current.Resources.MergedDictionaries;

            // When following the system, a null IsLightSysTheme result counts as false. Otherwise
            // the flag is true if any merged dictionary matches the dark URI.
            var isPreDark = followSystemTheme ? WpfAtomUtils.IsLightSysTheme().GetValueOrDefault() :
                resourceDictionaries.FirstOrDefault(d =>
                    {
                        // Dictionaries without a Source, such as ones built in code, never match.
                        if (d.Source == null) return false;
                        // Absolute sources must equal the dark URI, while relative ones need only
                        // be contained in it, both under CurrentCultureIgnoreCase. Example:
                        // "/IxdaLia.Wpf.Core;component/Resources/DarkTheme.xaml" matches the
                        // default dark URI.
                        var isDark = d.Source.IsAbsoluteUri
                            ? darkThemeUri.EqualsIgnoreCase(d.Source.OriginalString,
                                StringComparison.CurrentCultureIgnoreCase)
                            : darkThemeUri.ContainsIgnoreCase(d.Source.OriginalString,
                                StringComparison.CurrentCultureIgnoreCase);
                        return isDark;
                    }) !=
                null;
            // True passes the dark URI first, false the light URI first.
            return isPreDark
                ? WpfAtomUtils.SwitchTheme(darkThemeUri, lightThemeUri)
                : WpfAtomUtils.SwitchTheme(lightThemeUri, darkThemeUri);
        }
    }
}
