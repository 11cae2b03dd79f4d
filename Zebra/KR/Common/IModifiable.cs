namespace Zebra.KR.Common
{
    /// <summary>
    /// IsModified is the read side of the change flag. IModifiableInternal.Modified is the setter
    /// side that raises it.
    /// </summary>
    internal interface IModifiable : IVersion
    {
        //which implementations should use the "Modified" method 
        //when updating member variables
        bool IsModified();
    }

    //setter methods to be used internally
    internal interface IModifiableInternal
    {
        //this method sets "isModified" to true
        //This method (or property) should be used by 
        //all setter methods so the client's apps 
        //knows when to commit updates
        void Modified();
    }
}
