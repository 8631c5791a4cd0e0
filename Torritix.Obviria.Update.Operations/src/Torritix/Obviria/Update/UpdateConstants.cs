namespace Torritix.Obviria.Update
{
    /// <summary>
    /// Constants of the update engine, imported by StubStageInfo (it takes none yet).
    /// </summary>
    internal static class UpdateConstants
    {
    }
}
