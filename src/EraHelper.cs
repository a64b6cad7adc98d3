/*
 * Builds era text and dates from the last entry of an injected era list, which is fetched anew on
 * each read of EraInfoList.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommonUtilities
{
    public class EraHelper
    {
        public List<EraInfoItem> EraInfoList => Injectors.GetEraInfoList();

        internal string GetNewestEraString(string formattedString)
        {
            if (EraInfoListIsEmpty())
            {
                // With no eras, the format is ignored and today's short date is returned.
                return DateTime.Now.ToShortDateString();
            }

            // Tokens are replaced longest first, so "ggg" and "gg" are not consumed by the single
            // "g". "ee" becomes year 01, and MM and dd come from parts 1 and 2 of the
            // space-separated StartDate, so "Y M D" fills MM with M and dd with D.
            string result = formattedString;
            var lastEra = EraInfoList.Last();
            result = result.Replace("ggg", lastEra.EraName);
            result = result.Replace("gg", lastEra.AbbEraName);
            result = result.Replace("g", lastEra.Shortcuts);
            var dataStr = lastEra.StartDate.Split(' ');
            result = result.Replace("ee", "01");
            result = result.Replace("MM", dataStr[1]);
            result = result.Replace("dd", dataStr[2]);

            return result;
        }

        private bool EraInfoListIsEmpty()
        {
            return EraInfoList == null || EraInfoList.Count == 0;
        }

        internal DateTime GetLastEraDate()
        {
            if (EraInfoListIsEmpty())
            {
                // 默认时间
                return new DateTime(2001, 03, 14, 13, 30, 55);
            }
            else
            {
                var strDate = EraInfoList.Last().StartDate.Split(' ');
                // Every space-separated part of StartDate must be an integer, or int.Parse throws.
                int[] intDate = strDate.Select(i => int.Parse(i)).ToArray();

                // 额外增加 13:30:55
                return new DateTime(intDate[0], intDate[1], intDate[2], 13, 30, 55);
            }

        }
    }

    public class EraInfoItem
    {
        public String EraName { get; set; }
        public String StartDate { get; set; }
        public String AbbEraName { get; set; }
        public String Shortcuts { get; set; }
    }
}
