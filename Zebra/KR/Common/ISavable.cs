namespace Zebra.KR.Common
{
    /// <summary>
    /// Inherits IVersion. Save returns nothing, so failure shows only as an exception.
    /// </summary>
    internal interface ISavable : IVersion
    {
        //will throw exception on failure
        void Save();
    }
}
