// Stand-in for the device's system log, which the ASL calls of libSystem.c search: a plain-text
// file named by the SYSTEM_LOG_FILE environment variable, one message a line: PID, time, sender
// and text, split by tabs. The host points it at a file and writes messages to it.
using System;
using System.IO;
using System.Runtime.InteropServices;

public static class SystemLog
{
    [DllImport("libc.so.6")]
    static extern int setenv(string name, string value, int overwrite);

    static string path;

    public static void Use(string logPath)
    {
        path = logPath;
        setenv("SYSTEM_LOG_FILE", logPath, 1);
    }

    public static void Write(int pid, string sender, string message)
    {
        File.AppendAllText(path, pid + "\t" + DateTimeOffset.UtcNow.ToUnixTimeSeconds() + "\t" + sender + "\t" + message + "\n");
    }
}
