using System.IO;
using UnityEngine;

/// <summary>
/// Several copies of the app can run at once; each gets a number (1 for the first) shown in its
/// window title: the lowest number whose lock file in the app's temp folder no other running copy
/// holds. The lock is held until the process ends.
/// </summary>
public static class WindowNameController
{
    private const int MAX_INSTANCES = 64;
    private static int instanceNumber;
    private static FileStream instanceLock;

    public static int GetWindowInstanceNumber()
    {
        if (instanceNumber == 0)
        {
            instanceNumber = 1;
            string folder = Application.temporaryCachePath;
            for (int n = 1; n <= MAX_INSTANCES && !string.IsNullOrEmpty(folder); n++)
            {
                try
                {
                    Directory.CreateDirectory(folder);
                    instanceLock = new FileStream(Path.Combine(folder, $"instance_{n}.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                    instanceNumber = n;
                    break;
                }
                catch (IOException)
                {
                }
            }
        }
        return instanceNumber;
    }

    public static string GetWindowTitle()
    {
        int number = GetWindowInstanceNumber();
        return number > 1 ? $"{GeneralConstants.APP_NAME} ({number})" : GeneralConstants.APP_NAME;
    }
}
