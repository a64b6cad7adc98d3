/*
 * Builds a Json.NET option string for a barcode. The first overload packs its separate arguments
 * into a dictionary and passes it to the second. The second adds colours and fixed flags, then the
 * options that apply to the chosen code type, and serializes the result.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CommonUtilities
{
    public class BarCodeHelper
    {
        public static string GetOption(string connection, string connectionNo, string version, string checkDigit, string checkDigitAlgorithm, string codeType, string background, string foreground)
        {
            return GetOption(new Dictionary<string, string>()
            {
                ["CodeType"] = codeType,
                ["Connection"] = connection,
                ["ConnectionNo"] = connectionNo,
                ["Version"] = version,
                ["CheckDigit"] = checkDigit,
                ["CheckDigitAlgorithm"] = checkDigitAlgorithm,
            }, background, foreground);
        }

        public static string GetOption(Dictionary<string, string> codeTypeOptions, string background, string foreground)
        {
            Dictionary<string, object> option = new Dictionary<string, object>();
            // Each colour is added only when given, so a null or empty value leaves its key out of
            // the JSON.
            if (!string.IsNullOrEmpty(foreground))
            {
                option.Add("ForeColor", foreground);
            }

            if (!string.IsNullOrEmpty(background))
            {
                option.Add("BackColor", background);
            }

            option.Add("ShowMessage", "true");
            option.Add("EncodingCodePage", "65001");
            // Connection, ConnectionNo and Version are emitted only for QRCode, and the dictionary
            // must hold those keys in that case or the indexer throws KeyNotFoundException.
            if (codeTypeOptions["CodeType"] == "QRCode")
            {
                option.Add("Connection", codeTypeOptions["Connection"]);
                option.Add("ConnectionNo", codeTypeOptions["ConnectionNo"]);
                option.Add("Version", codeTypeOptions["Version"]);
            }
            if (codeTypeOptions["CodeType"] == "NW7")
            {
                option.Add("CheckDigitAlgorithm", codeTypeOptions["CheckDigitAlgorithm"]);
            }

            // CheckDigit and CodeType are read for every code type, so codeTypeOptions must always
            // contain both keys.
            option.Add("CheckDigit", codeTypeOptions["CheckDigit"]);

            return JsonConvert.SerializeObject(option);
        }
    }
}
