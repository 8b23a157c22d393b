using System;

namespace SyveZa.Services;

/// <summary>Best-effort human label for this device: hostname + OS version.</summary>
public static class DeviceLabel
{
    /// <summary>
    /// Shows only the major and minor OS version numbers, so a host "PC1" on version 10.0.22631
    /// reads "PC1 (Windows 10.0)".
    /// </summary>
    public static string Current => $"{Environment.MachineName} (Windows {Environment.OSVersion.Version.Major}.{Environment.OSVersion.Version.Minor})";
}
