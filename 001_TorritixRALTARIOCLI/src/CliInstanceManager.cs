using System.Threading;

namespace Torritix.RALTARIO.CLI
{
  public class CliInstanceManager
  {
    private static Mutex _mutex;

    private bool releaseRequired;

    /// <summary>
    /// The Global\ prefix shares the mutex across all user sessions on the machine.
    /// </summary>
    private const string PROCESS_START_MUTEX_NAME = "Global\\TorritixClientSystemUpdate";

    public CliInstanceManager()
    {
    }

    ~CliInstanceManager()
    {
      if (this.releaseRequired)
        this.ReleaseInstance();
    }

    public void ReleaseInstance()
    {
      if (!this.releaseRequired)
        return;
      CliInstanceManager._mutex.ReleaseMutex();
      CliInstanceManager._mutex.Close();
    }

    public bool IsFirstInstance()
    {
      CliInstanceManager._mutex = new Mutex(false, "Global\\TorritixClientSystemUpdate");
      // Zero timeout returns at once; true means this process now owns the mutex, false that
      // another instance holds it.
      return CliInstanceManager._mutex.WaitOne(0, false);
    }
  }
}
