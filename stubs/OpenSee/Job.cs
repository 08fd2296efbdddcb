// Stand-in for OpenSee's Job (a Windows job object that ends the tracker process with the app): there is no
// job object here, so it only keeps the handles it was given.
using System;
using System.Collections.Generic;

namespace OpenSee
{
    public partial class Job : IDisposable
    {
        private readonly List<IntPtr> processes = new List<IntPtr>();

        public bool AddProcess(IntPtr processHandle)
        {
            processes.Add(processHandle);
            return true;
        }

        public void Dispose()
        {
            processes.Clear();
        }
    }
}
