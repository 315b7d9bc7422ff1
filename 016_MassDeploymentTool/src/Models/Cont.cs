/*
 * Wraps one lazily created Unity container behind static register and resolve calls, so types must
 * be registered through RegisterType before Resolve can build them. GetInstance creates the
 * instance on first use, and every later call reuses it.
 */
using Unity;

namespace MassDeploymentTool.Models
{
    public class Cont : System.IDisposable
    {
        private UnityContainer container;

        private static Cont instance;

        public static void RegisterType<TInterface, TType>() where TInterface : class where TType : class, TInterface
        {
            GetInstance().container.RegisterType<TInterface, TType>();
        }

        public static TInterface Resolve<TInterface>() where TInterface : class
            => GetInstance().container.Resolve<TInterface>();

        private static Cont GetInstance()
        {
            // Reads the static field into a local, creates the object only while it is still null,
            // then stores it, so the first caller of either static method triggers construction.
            Cont instance = Cont.instance;
            if (instance == null)
            {
                instance = new Cont();
                Cont.instance = instance;
            }
            return instance;
        }

        private Cont()
        {
            this.container = new UnityContainer();
        }

        #region IDisposable Support

        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    container.Dispose();
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        #endregion
    }
}
