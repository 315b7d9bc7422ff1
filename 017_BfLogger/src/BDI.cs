using Unity;
using System;

namespace BfLogger
{
  /// <summary>
  /// Process-wide holder of one Unity container, so registrations made anywhere are visible to
  /// every later Resolve through the static helpers.
  /// </summary>
  public class BDI
  {
    /******************
     * Static parameter *
     ******************/
    /*
     * Singleton (created by eager initialization)
     */
    private static BDI mSelf = new BDI();

    /***********
     * Getters *
     ***********/
    /// <summary>
    /// Get BDI instance.
    /// </summary>
    /// <returns>BDI instance</returns>
    public static BDI GetInstance()
    {
      // Never null: the instance is built when the class is first touched, before any caller can
      // reach this.
      return mSelf;
    }

    /// <summary>
    /// Resolve dependency.
    /// </summary>
    public static TInterface Resolve<TInterface>()
      where TInterface : class
    {
      // Without a registration for the interface, resolving fails, because Unity cannot build an
      // interface or abstract type by itself; check IsRegistered first when the platform library
      // may be absent.
      return GetInstance().mContainer.Resolve<TInterface>();
    }

    /// <summary>
    /// Register new dependency which is not singleton.
    /// </summary>
    /// <typeparam name="TInterface">Interface to be registered.</typeparam>
    /// <typeparam name="TType">Instance class to be registered which should inherit TInterface class.</typeparam>
    public static void RegisterType<TInterface, TType>()
      where TInterface : class
      where TType : class, TInterface
    {
      // Each Resolve builds a fresh TType; registering the same interface again replaces the
      // earlier mapping rather than adding a second one.
      GetInstance().mContainer.RegisterType<TInterface, TType>();
    }

    /// <summary>
    /// Determine whether specified type is already registered or not.
    /// </summary>
    public static bool IsRegistered(Type type)
    {
      // Only explicit registrations count, so a concrete class that Unity could still build on
      // demand reports false here.
      return GetInstance().mContainer.IsRegistered(type);
    }

    /// <summary>
    /// Determine whether specified type is already registered or not.
    /// </summary>
    public static bool IsRegistered<TInterface>()
      where TInterface : class
    {
      return GetInstance().mContainer.IsRegistered<TInterface>();
    }

    /***********
     * Members *
     ***********/
    /// <summary>
    /// Dependency injection container.
    /// </summary>
    public UnityContainer mContainer = new UnityContainer();

    /***********
     * Methods *
     ***********/
    /// <summary>
    /// Private constructor.
    /// </summary>
    private BDI()
    {
    }
  }
}
