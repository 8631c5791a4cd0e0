/*
 * Allows one process at a time by holding a machine-wide named mutex: IsFirstInstance tries to
 * take it, and ReleaseInstance gives it back only if taken.
 */
using System.Threading;

namespace Torritix.RALTARIO.CLI
{
  public class CliInstanceManager
  {
    private static Mutex _mutex;

    private bool releaseRequired;

    private const string PROCESS_START_MUTEX_NAME = "Global\\TorritixClientSystemUpdate";

    public CliInstanceManager()
    {
    }

    ~CliInstanceManager()
    {
      // The finalizer thread does not own the mutex, so it can only close the handle.
      if (this.releaseRequired)
        CliInstanceManager._mutex.Close();
    }

    public void ReleaseInstance()
    {
      if (!this.releaseRequired)
        return;
      // ReleaseMutex must run on the thread that called IsFirstInstance.
      CliInstanceManager._mutex.ReleaseMutex();
      CliInstanceManager._mutex.Close();
      this.releaseRequired = false;
    }

    public bool IsFirstInstance()
    {
      CliInstanceManager._mutex = new Mutex(false, "Global\\TorritixClientSystemUpdate");
      // A zero timeout tests ownership without blocking, so this is false while another process
      // holds the mutex.
      this.releaseRequired = CliInstanceManager._mutex.WaitOne(0, false);
      return this.releaseRequired;
    }
  }
}
