/*
 * Sends mail to one recipient or a list with the given EmailSetting; each overload takes an asnyc
 * flag and returns a string.
 */
using System.Collections.Generic;
using Forguncy.Common;

namespace CommonUtilities
{
    public interface IMail
    {
        string Send(string to, string title, string content, EmailSetting emailSettings, bool asnyc);
        string Send(List<string> to, string title, string content, EmailSetting emailSettings, bool asnyc);
    }
}
