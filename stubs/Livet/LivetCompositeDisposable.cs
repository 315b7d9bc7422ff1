// Stand-in for Livet's LivetCompositeDisposable (the Livet package is not served): disposes what
// it holds, once, in the order added; what is added after that is disposed at once.
using System;
using System.Collections.Generic;

namespace Livet
{
    public class LivetCompositeDisposable : IDisposable
    {
        private readonly List<IDisposable> items = new List<IDisposable>();
        private bool disposed;

        public void Add(IDisposable item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            lock (items)
            {
                if (!disposed)
                {
                    items.Add(item);
                    return;
                }
            }
            item.Dispose();
        }

        public void Dispose()
        {
            IDisposable[] toDispose;
            lock (items)
            {
                if (disposed) return;
                disposed = true;
                toDispose = items.ToArray();
                items.Clear();
            }
            foreach (var item in toDispose) item.Dispose();
        }
    }
}
