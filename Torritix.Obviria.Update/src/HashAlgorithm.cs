namespace Torritix.Obviria.Update
{
    /// <summary>
    /// Algorithm of a package's hash, parsed (ignoring case) from the catalog's algorithm
    /// attribute.
    /// </summary>
    public enum HashAlgorithm
    {
        Md5,
        Sha1,
        Sha256,
        Sha384,
        Sha512
    }
}
