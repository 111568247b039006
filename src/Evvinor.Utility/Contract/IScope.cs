/*
 * Declares a disposable scope that also has a Complete call, separate from Dispose.
 */
using System;

namespace Evvinor.Utility.Contract
{
    public interface IScope : IDisposable
    {
        void Complete();
    }
}
