/*
 * Reads era entries from the Windows registry key for Japanese calendar eras and caches them. The
 * first read of EraInfoItems loads the list, and later reads reuse it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace CommonUtilities
{
    internal class EraFromRegistry
    {
        private static List<EraInfoItem> _eraInfoItems = null;

        public static List<EraInfoItem> EraInfoItems
        {
            get
            {
                // A missing key yields an empty, non-null list, which is cached as well, so later
                // reads do not touch the registry again.
                if (_eraInfoItems == null)
                {
                    _eraInfoItems = GetEraFromRegistry();
                }

                return _eraInfoItems;
            }
        }

        private static List<EraInfoItem> GetEraFromRegistry()
        {
            List<EraInfoItem> eraInfoItems = new List<EraInfoItem>();
            using (var reg = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Nls\Calendars\Japanese\Eras"))
            {
                if (reg != null)
                {
                    var names = reg.GetValueNames();
                    foreach (var name in names)
                    {
                        try
                        {
                            string value = reg.GetValue(name) as string;
                            if (string.IsNullOrEmpty(value))
                            {
                                continue;
                            }

                            // Only value names that DateTime.TryParse accepts become entries, and
                            // the name itself is kept as StartDate.
                            if (!DateTime.TryParse(name, out _))
                            {
                                continue;
                            }

                            // The value is split on underscores and parts 0, 1 and 3 are used, so
                            // "w_x_y_z" gives EraName w, AbbEraName x and Shortcuts z. A value
                            // with fewer than four parts throws, and the catch below skips that
                            // entry.
                            var strValue = value.Split('_');
                            eraInfoItems.Add(new EraInfoItem()
                            {
                                EraName = strValue[0],
                                AbbEraName = strValue[1],
                                Shortcuts = strValue[3],
                                StartDate = name
                            });
                        }
                        catch
                        {
                            continue;
                        }
                    }
                }
            }

            return eraInfoItems;
        }
    }
}
