using System;
using System.Diagnostics;
using System.Linq;

/// <summary>
/// Several copies of the app can run at once; each gets a number (1 for the first) by its start
/// order, shown in its window title.
/// </summary>
public static class WindowNameController
{
    private static int instanceNumber;

    public static int GetWindowInstanceNumber()
    {
        if (instanceNumber == 0)
        {
            try
            {
                using Process self = Process.GetCurrentProcess();
                Process[] copies = Process.GetProcessesByName(self.ProcessName);
                instanceNumber = 1 + copies.Count(p => p.Id != self.Id && startedBefore(p, self));
                foreach (Process copy in copies)
                {
                    copy.Dispose();
                }
            }
            catch (Exception)
            {
                instanceNumber = 1;
            }
        }
        return instanceNumber;
    }

    private static bool startedBefore(Process other, Process self)
    {
        try
        {
            return other.StartTime < self.StartTime;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public static string GetWindowTitle()
    {
        int number = GetWindowInstanceNumber();
        return number > 1 ? $"{GeneralConstants.APP_NAME} ({number})" : GeneralConstants.APP_NAME;
    }
}
