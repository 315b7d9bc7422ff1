// Stand-in for Livet's ViewModel (the Livet package is not served): the base of the suite's view
// models, owning a CompositeDisposable that is disposed with it.
using System;

namespace Livet
{
    public abstract class ViewModel : IDisposable
    {
        private LivetCompositeDisposable compositeDisposable;

        public LivetCompositeDisposable CompositeDisposable
        {
            get => compositeDisposable ??= new LivetCompositeDisposable();
            set => compositeDisposable = value;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                compositeDisposable?.Dispose();
            }
        }
    }
}
