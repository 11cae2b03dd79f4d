namespace Zebra.KR.Common
{
    /// <summary>
    /// Inherits IVersion, so every loadable object also reports its Version.
    /// </summary>
    internal interface ILoadable : IVersion
    {
        //will throw exception on failure
        bool Load();
    }
}
