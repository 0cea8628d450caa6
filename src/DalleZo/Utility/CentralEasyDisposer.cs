/*
 * Tracks disposable resources through a reference counter: Register adds an entry, Reuse raises
 * its count, Release lowers it and disposes the resource once it reaches zero, and Dispose
 * disposes each resource the counter returns from GetAll.
 */
using System;

namespace DalleZo.Utility
{
    class CentralEasyDisposer : IDisposable
    {
        ~CentralEasyDisposer()
        {
        }
        
        public void Dispose()
        {
            doCleanup();
        }

        internal void Register(IDisposable resource)
        {
            Param.NotNull(resource);

            myRefCounter.CreateEntry(resource);
        }

        internal bool IsRegistered(IDisposable resource)
        {
            Param.NotNull(resource);

            return myRefCounter.GetRefCount(resource) > 0;
        }

        internal bool Reuse(IDisposable resource)
        {
            Param.NotNull(resource);

            return myRefCounter.IncRefCount(resource) > 0;
        }

        internal void Release(IDisposable resource)
        {
            Param.NotNull(resource);

            // The resource is disposed only when the decremented count is exactly zero.
            if(myRefCounter.DecRefCount(resource) == 0) {
                resource.Dispose();
            }
        }

        private void doCleanup()
        {
            // A null counter marks a finished cleanup, so repeated Dispose calls do nothing.
            if(myRefCounter == null) {
                return;
            }

            DestroyAll();
            myRefCounter = null;
        }

        private void DestroyAll()
        {
            foreach(IDisposable freeee in myRefCounter.GetAll()) {
                freeee.Dispose();
            }
            // The counter is cleared only after the loop has disposed each returned resource.
            myRefCounter.Clear();
        }

        DisposableRefCount myRefCounter = new DisposableRefCount();
    }
}
