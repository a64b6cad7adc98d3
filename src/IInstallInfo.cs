/*
 * Contract for reading install data as bytes, adjusting the current time and saving the install
 * date.
 */
using Forguncy.Common;
using System;
using System.Security.Cryptography;

namespace CommonUtilities
{
    public interface IInstallInfo
    {
        byte[] GetInstallData();

        DateTime AdjustNow();

        bool SaveInstallDate();
    }
}
