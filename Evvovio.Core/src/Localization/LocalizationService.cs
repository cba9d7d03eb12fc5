using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using Evvovio.Core;

namespace Evvovio.Core.Localization;

/// <summary>
/// Class exposing an interface for the <see cref="LocalizationService"/>
/// </summary>
public class LocalizationService: ILocalizationServiceFactory
{
    private static readonly ILocalizationService Localizer;

    /// <summary>
    /// Keyed by simple assembly name, so two assemblies with the same name but different versions
    /// share one service.
    /// </summary>
    private static readonly ConcurrentDictionary<string, ILocalizationService> LocalizerAssemblyCache = new ConcurrentDictionary<string, ILocalizationService>();

    private static CultureInfo currentCulture;

    public static event EventHandler CurrentCultureChanged;

    public static CultureInfo CurrentCulture => currentCulture;

    static LocalizationService()
    {
        // Built in the static constructor, so it is in the cache before any error message needs
        // it.
        Localizer = ForAssemblyOf<LocalizationService>();
    }

    /// <summary>
    /// Sets the current culture and the current ui culture
    /// </summary>
    /// <param name="cultureInfo"></param>
    /// <param name="setUiCulture"> Should this culture also be set as the UI culture?</param>
    public static void SetCurrentCulture(CultureInfo cultureInfo, bool setUiCulture = true)
    {
        // Compares references. An equal but separate CultureInfo instance is still stored, but the
        // event fires only when the name changes, ignoring case.
        if (currentCulture != cultureInfo)
        {
            bool cultureNameChanged = !string.Equals(cultureInfo?.Name, currentCulture?.Name, StringComparison.OrdinalIgnoreCase);

            currentCulture = cultureInfo;
            if (cultureNameChanged)
            {
                // The sender is null because this is a static event.
                CurrentCultureChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        // Null clears only the stored culture. The UI culture is left as it was.
        if (setUiCulture && cultureInfo != null)
        {
            CultureInfo.CurrentUICulture = cultureInfo;
            CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
        }
    }

    /// <summary>
    /// Creates or returns a <see cref="ILocalizationService"/> for the assembly that contains the specified type.
    /// </summary>
    /// <typeparam name="T"> Type that is used to resolve the assembly.</typeparam>
    /// <returns>The <see cref="ILocalizationService"/> for the assembly that contains the specified type. </returns>
    public static ILocalizationService ForAssemblyOf<T>()
    {
        return GetOrCreateLocalizationService(typeof(T).Assembly);
    }

    /// <summary>
    /// Creates or returns a <see cref="ILocalizationService"/> for the assembly that contains the specified type.
    /// </summary>
    /// <param name="classInAssembly"> An instance of a class that is declared within the contains the specified type.</param>
    /// <returns>The <see cref="ILocalizationService"/> for the assembly that contains the specified type. </returns>
    /// <example>If you want to access localized strings from a class within your assembly, use this overload with "this".</example>
    /// <code language="c#">
    /// var myDialog = new MyDialog();
    /// var localizer = LocalizationService.ForAssemblyOf(myDialog);
    /// </code>
    /// <exception cref="ArgumentNullException"></exception>
    public static ILocalizationService ForAssemblyOf(object classInAssembly)
    {
        ArgumentGuard.ThrowIfNull(classInAssembly, nameof(classInAssembly));
        return GetOrCreateLocalizationService(classInAssembly.GetType().Assembly);
    }

    /// <summary>
    /// Creates or returns a <see cref="ILocalizationService"/> for the assembly that contains the specified type.
    /// </summary>
    /// <param name="typeInAssembly"> Type that is declared within the assembly for which the <see cref="ILocalizationService"/> should be returned</param>
    /// <returns>The <see cref="ILocalizationService"/> for the assembly that contains the specified type. </returns>
    public static ILocalizationService ForAssemblyOf(Type typeInAssembly)
    {
        ArgumentGuard.ThrowIfNull(typeInAssembly, nameof(typeInAssembly));
        return GetOrCreateLocalizationService(typeInAssembly.Assembly);
    }

    ILocalizationService ILocalizationServiceFactory.ForAssemblyOf<T>()
    {
        return ForAssemblyOf<T>();
    }

    ILocalizationService ILocalizationServiceFactory.ForAssemblyOf(Type typeInAssembly)
    {
        return ForAssemblyOf(typeInAssembly);
    }

    ILocalizationService ILocalizationServiceFactory.ForAssemblyOf(object classInAssembly)
    {
        return ForAssemblyOf(classInAssembly);
    }

    private static ILocalizationService GetOrCreateLocalizationService(Assembly assembly)
    {
        string? assemblyName = new AssemblyName(assembly.FullName).Name;
        // The static lambda receives the assembly through the extra argument, so it captures
        // nothing. Under a race, the factory can run more than once, but only one service is kept.
        return LocalizerAssemblyCache.GetOrAdd(assemblyName, static (name, args) => new LocalizationServiceImplementation(args), assembly);
    }
    private class LocalizationServiceImplementation : ILocalizationService
    {
        private readonly Assembly assembly;


        private readonly ConcurrentDictionary<string, IStringLocalizer> cultureCachePerAssembly = new ConcurrentDictionary<string, IStringLocalizer>();

        public LocalizationServiceImplementation(Assembly assembly)
        {
            ArgumentGuard.ThrowIfNull(assembly, nameof(assembly));

            this.assembly = assembly;
        }

        public string Localize(string inputString)
        {
            return GetLocalizer()[inputString];
        }

        public string Localize(string inputString, params object[] arguments)
        {
            return GetLocalizer()[inputString, arguments];
        }

        public string LocalizeForCulture(CultureInfo culture, string inputString)
        {
            return GetLocalizer(culture)[inputString];
        }

        public string LocalizeForCulture(CultureInfo culture, string inputString, params object[] arguments)
        {
            return GetLocalizer(culture)[inputString, arguments];
        }

        private IStringLocalizer GetLocalizer(CultureInfo culture = null)
        {
            string assemblyName = new AssemblyName(assembly.FullName).Name;

            // Every implementation is created through the cache, so this check fails only if the
            // cache entry is missing.
            if (!LocalizerAssemblyCache.TryGetValue(assemblyName, out _))
            {
                throw new InvalidOperationException(Localizer.Localize("No localizer was instantiated for the assembly {0}", assemblyName));
            }

            // The culture to use is, in order, the explicit argument, the stored current culture,
            // then the thread's UI culture.
            var cultureToUse = culture ?? CurrentCulture ?? CultureInfo.CurrentUICulture;

            // One localizer per culture name. Its files are read once, so later changes to those
            // files are not seen.
            return cultureCachePerAssembly.GetOrAdd(cultureToUse.Name, key => new ResourceLocalizer(assembly, cultureToUse));
        }
    }
}
