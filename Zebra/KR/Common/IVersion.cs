/*
 * Gives loadable, savable and modifiable types one way to report a Version.
 */
using System;

namespace Zebra.KR.Common
{
    public interface IVersion
    {
        Version Version();
    }
}
