/*
 * Works in two steps. At startup, AddReferenceCheck registers the services and the controller.
 * UseReferenceCheck, called on the built provider, then lets the reference check see that an IAkt
 * or IPerson refers to another record. That happens when one of its free fields holds the record's
 * Id as text under a relation path set by a field template. For each owner type, the templates are
 * grouped by target type according to their Format prefix, and one expression predicate is built
 * and registered per target type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Evvovio.BusinessModel;
using Evvovio.Common.FreieFelder;
using Evvovio.Common.Services;
using Evvovio.Core.Extensions;
using Evvovio.Data;
using Evvovio.Data.Remote.AspNetCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace SeldaRen.Data.Extensions
{
    public static class ReferenceCheckDependencyInjectionExtensions
    {
        /// <summary>
        /// Registers the reference check, its field template provider and the controller that
        /// exposes it over HTTP. Only that controller is added, not its assembly, whose CRUD
        /// controllers the CRUD plug-in turns on.
        /// </summary>
        public static void AddReferenceCheck(this IServiceCollection services)
        {
            services.AddLocaleProvider();

            services.TryAddSingleton<IFreieFelderVorlagenProvider, FreieFelderVorlagenProvider>();
            services.TryAddSingleton<IReferenceCheck, ReferenceCheck>();

            services
                .AddControllers()
                .ConfigureApplicationPartManager(x => x.ApplicationParts.Add(new ControllerTypePart(typeof(ReferenceCheckController))));
        }

        /// <summary>
        /// This is Enumerable.Any with a predicate, closed over IFreiesFeld. Taking the first
        /// overload with two parameters selects that form over the parameterless one.
        /// </summary>
        private static readonly MethodInfo AnyMethodInfo = typeof(Enumerable)
            .GetMethods()
            .First(x => x.Name == "Any" && x.GetParameters().Length == 2)
            .MakeGenericMethod(typeof(IFreiesFeld));

        private static readonly MethodInfo ToStringMethod = typeof(object).GetMethod("ToString")!;

        /// <summary>
        /// Calling List&lt;string&gt;.Contains inside the expression lets each predicate test the
        /// field's RelName against its own constant list of paths.
        /// </summary>
        private static readonly MethodInfo ContainsMethod = typeof(List<string>).GetMethod("Contains")!;

        /// <summary>
        /// Must run after AddReferenceCheck, because both services are resolved with
        /// GetRequiredService and throw if they are missing.
        /// </summary>
        public static void UseReferenceCheck(this IServiceProvider serviceProvider)
        {
            var referenceCheck = serviceProvider.GetRequiredService<IReferenceCheck>();
            var freieFelderVorlagenProvider = serviceProvider.GetRequiredService<IFreieFelderVorlagenProvider>();

            {
                var owner = Expression.Parameter(typeof(IAkt), "x");
                // Builds x => x.FreieFelder for IAkt through the property's getter method. The
                // IPerson block below does the same for persons.
                AddFreieFelderPredicatesOf(
                    Expression.Lambda<Func<IAkt, IEnumerable<IFreiesFeld>>>(
                        Expression.Property(
                            owner,
                            typeof(IAkt).GetMethod("get_FreieFelder")!),
                        owner),
                    referenceCheck,
                    freieFelderVorlagenProvider);
            }
            {
                var owner = Expression.Parameter(typeof(IPerson), "x");
                AddFreieFelderPredicatesOf(
                    Expression.Lambda<Func<IPerson, IEnumerable<IFreiesFeld>>>(
                        Expression.Property(
                            owner,
                            typeof(IPerson).GetMethod("get_FreieFelder")!),
                        owner),
                    referenceCheck,
                    freieFelderVorlagenProvider);
            }
        }

        private static void AddFreieFelderPredicatesOf<T>(
            Expression<Func<T, IEnumerable<IFreiesFeld>>> getter,
            IReferenceCheck referenceCheck,
            IFreieFelderVorlagenProvider felderVorlagenProvider)
        {
            var relPfadePerType = CollectRelPfadePerType<T>(felderVorlagenProvider);

            var owner = getter.Parameters[0];
            var body = getter.Body;

            foreach (var (type, relPfade) in relPfadePerType)
            {
                var freiesFeld = Expression.Parameter(typeof(IFreiesFeld));

                var target = Expression.Parameter(type);
                // The target's Id is turned into text so it can be compared with the field's Wert.
                // For example, a target with Id 42 matches a field whose Wert is "42".
                var idText = Expression.Call(Expression.Property(target, "Id"), ToStringMethod);
                var idEqualsWert = Expression.Equal(Expression.Property(freiesFeld, nameof(IFreiesFeld.Wert)), idText);

                var relPfadRight = Expression.Constant(relPfade);
                var right = Expression.Call(relPfadRight, ContainsMethod, Expression.Property(freiesFeld, nameof(IFreiesFeld.RelName)));

                var innerLambda = Expression.Lambda(Expression.AndAlso(idEqualsWert, right), freiesFeld);
                // The result is (owner, target) => owner.FreieFelder.Any(f => f.Wert ==
                // target.Id.ToString() && relPfade.Contains(f.RelName)). It reuses the getter's
                // own parameter, so the getter body stays bound to it.
                var outerLambda = Expression.Lambda(Expression.Call(null, AnyMethodInfo, body, innerLambda), owner, target);

                // One predicate is registered per pair of target type and owner type. For example,
                // IPerson targets that are referenced from IAkt owners.
                referenceCheck.RegisterCustomPredicate(type, typeof(T), outerLambda);
            }
        }

        private static Dictionary<Type, List<string>> CollectRelPfadePerType<T>(IFreieFelderVorlagenProvider felderVorlagenProvider)
        {
            var result = new Dictionary<Type, List<string>>();
            var vorlagen = felderVorlagenProvider.GetVorlagenFor<T>();
            var flattenedVorlagen = vorlagen.Flatten();

            foreach (var vorlage in flattenedVorlagen)
            {
                // Templates without a format or a relation path cannot express a reference and are
                // skipped.
                if (string.IsNullOrEmpty(vorlage.Format) || string.IsNullOrEmpty(vorlage.RelPfad))
                { continue; }

                // Only "LON" (IPerson), "LOA" (IAkt) and "DC" (IDokument) formats are collected.
                // Other prefixes add nothing, and a target type that no template names gets no
                // predicate.
                if (vorlage.Format.StartsWith("LON", StringComparison.Ordinal))
                {
                    result.GetOrAddValue(typeof(IPerson)).Add(vorlage.RelPfad);
                }

                if (vorlage.Format.StartsWith("LOA", StringComparison.Ordinal))
                {
                    result.GetOrAddValue(typeof(IAkt)).Add(vorlage.RelPfad);
                }

                if (vorlage.Format.StartsWith("DC", StringComparison.Ordinal))
                {
                    result.GetOrAddValue(typeof(IDokument)).Add(vorlage.RelPfad);
                }
            }

            return result;
        }
    }
}
