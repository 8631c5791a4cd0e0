namespace Torritix.Obviria.Update
{
    /// <summary>
    /// Severity of a package; the values are the catalog's codes ("1", "2", "3").
    /// </summary>
    public enum Criticality
    {
        Recommended = 1,
        Critical = 2,
        Optional = 3
    }
}
