/*
 * Merges several data context factories into one: the constructor stores the given factories and
 * re-raises each one's Saving and Saved events as its own. CreateContext builds a context by
 * reflection, passing the whole factory array to it. An entity type counts as supported if any
 * wrapped factory supports it.
 */
using Evvovio.Core;
using Evvovio.Core.Localization;
using System;

namespace Evvovio.Data;

public class MultiDataContextFactory<T> : IDataContextFactory<T> where T : IDataContext
{
    private static readonly ILocalizationService Localizer = Data.Localizer.Instance;

    private readonly IDataContextFactory[] factories;
    private readonly Type? contextClassType;

    public MultiDataContextFactory(params IDataContextFactory[] factories)
    {
        ArgumentGuard.ThrowIfNullOrEmpty(factories);

        this.factories = factories;

        foreach (var factory in factories)
        {
            // Events are forwarded with this factory as sender.
            factory.Saved += (s, e) => this.Saved?.Invoke(this, e);
            factory.Saving += (s, e) => this.Saving?.Invoke(this, e);
        }
    }

    /// <summary>
    /// A null class type makes CreateContext fall back to T; any other type must be assignable to T
    /// or the final cast throws.
    /// </summary>
    public MultiDataContextFactory(Type? contextClassType, params IDataContextFactory[] factories)
        : this(factories)
    {
        this.contextClassType = contextClassType;
    }

    public event EventHandler<BeforeSaveEventArgs> Saving;

    public event EventHandler<SaveEventArgs> Saved;

    public T CreateContext()
    {
        // The array is passed as one constructor argument, so the chosen class needs a constructor
        // taking IDataContextFactory[].
        var context = Activator.CreateInstance(this.contextClassType ?? typeof(T), new object[] { this.factories });
        if (context == null)
        {
            throw new InvalidOperationException(Localizer.Localize("Context creation was not succesful"));
        }

        return (T)context;
    }

    public bool SupportsEntityType(Type type) => this.factories.Any(x => x.SupportsEntityType(type));

    IDataContext? IDataContextFactory.CreateContext() => this.CreateContext();
}
