using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evvovio.Core;
using Evvovio.Core.Conditions;
using Evvovio.Core.Extensions;
using Evvovio.Core.Localization;
using Evvovio.Core.Logging;
using Evvovio.Metadata.Attributes;
using Serilog;

namespace Evvovio.Metadata
{
    /// <summary>
    /// Service implementation for <see cref="IMetadataService"/> using reflection.
    /// </summary>
    public class MetadataService : IMetadataService
    {
        /// <summary>
        /// <see cref="ILogger"/> to use.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.Logger.ForCurrentClass();

        /// <summary>
        /// <see cref="ILocalizationService"/> instance to use.
        /// </summary>
        private static readonly ILocalizationService Localizer = Metadata.Localizer.Instance;

        /// <summary>
        /// <see cref="ILocalizationServiceFactory"/> instance to use.
        /// </summary>
        private readonly ILocalizationServiceFactory? localizationServiceFactory;

        /// <summary>
        /// <see cref="ConcurrentDictionary{TKey,TValue}"/> with <see cref="TypeMetadata"/> by <see cref="System.Type"/>;
        /// concurrent, since the server adds to it on request threads.
        /// </summary>
        private readonly ConcurrentDictionary<Type, TypeMetadata> typeCache = new ConcurrentDictionary<Type, TypeMetadata>();

        /// <summary>
        /// Initializes a new instance of the <see cref="MetadataService"/> class.
        /// </summary>
        /// <param name="localizationServiceFactory">The <see cref="ILocalizationServiceFactory"/> to use.</param>
        public MetadataService(ILocalizationServiceFactory? localizationServiceFactory = null)
        {
            // Without a factory every label is a constant string, so there is nothing to
            // relocalize and no culture subscription is made.
            this.localizationServiceFactory = localizationServiceFactory;
            if (localizationServiceFactory != null)
            {
                // The handler is attached to a static event and never detached, so the service
                // stays reachable for as long as that event exists.
                LocalizationService.CurrentCultureChanged += LocalizationService_CurrentCultureChanged;
            }
        }

        /// <inheritdoc/>
        public event EventHandler<ValueEventArgs<TypeMetadata>>? TypeAdded;

        /// <inheritdoc/>
        public IEnumerable<TypeMetadata> TypeMetadata => this.typeCache.Values;

        /// <inheritdoc/>
        public void ScanAssembly(Assembly assembly)
        {
            ArgumentGuard.ThrowIfNull(assembly, nameof(assembly));

            this.AddTypes(GetTypes(assembly));
        }

        /// <inheritdoc/>
        public void AddTypes(IEnumerable<Type> types)
        {
            ArgumentGuard.ThrowIfNull(types, nameof(types));

            var typesToAdd = new List<TypeMetadata>();
            foreach (var type in types)
            {
                // Types already cached are skipped, so scanning the same assembly twice raises no
                // second TypeAdded event for them.
                if (!this.typeCache.ContainsKey(type))
                {
                    // References are deferred here and set for the whole batch below, so members
                    // can point at types added later in the same batch.
                    var typeMetadata = this.CreateMetadataWithMembers(type, false);
                    typesToAdd.Add(typeMetadata);
                    // Caching each type before references are resolved lets SetReferenceMetadata
                    // find batch members in the cache instead of creating them again.
                    if (!this.typeCache.ContainsKey(type))
                    {
                        this.AddToCache(typeMetadata);
                    }
                }
            }

            this.SetReferenceMetadata(typesToAdd);
            // This runs after references are set and walks the whole cache, so interfaces added in
            // earlier batches are merged too.
            this.AddMembersOfInterfaces();
        }

        /// <inheritdoc/>
        public TypeMetadata GetMetadata(Type type)
        {
            ArgumentGuard.ThrowIfNull(type, nameof(type));

            if (!this.typeCache.TryGetValue(type, out var typeMetadata))
            {
                // Types without the attribute get fresh metadata without members on every call and
                // are never cached.
                if (!type.HasAttribute<TypeMetadataAttribute>())
                {
                    return CreateMetadata(type);
                }

                typeMetadata = this.CreateMetadataWithMembers(type, true);
                // CreateMetadataWithMembers has already cached this type, so it is added here
                // only when it is still missing.
                if (!this.typeCache.ContainsKey(type))
                {
                    this.AddToCache(typeMetadata);
                }
            }

            return typeMetadata;
        }

        /// <inheritdoc/>
        public MemberMetadata GetMetadata(MemberInfo member)
        {
            ArgumentGuard.ThrowIfNull(member, nameof(member));
            ArgumentNullException.ThrowIfNull(member.DeclaringType);

            // don't switch to GetMetadata because we don't want to check the attribute
            var declaringTypeMetadata = this.GetMetadataWithoutAttribute(member.DeclaringType);
            // GetMember returns null for a member that is not in the table, such as a non-public
            // member or one from an uncached interface.
            return declaringTypeMetadata.GetMember(member);
        }

        /// <summary>
        /// Gets all members of a type.
        /// </summary>
        /// <param name="type">The <see cref="Type"/> to get the members from.</param>
        /// <returns>All members of a type.</returns>
        private static IEnumerable<MemberInfo> GetMembers(Type type)
        {
            foreach (var propertyInfo in type.GetProperties())
            {
                yield return propertyInfo;
            }

            var bindingFlags = BindingFlags.Public;
            if (type.IsEnum)
            {
                // Enum values are public static fields; without Static only instance fields, such
                // as an enum's value__, would be listed.
                bindingFlags |= BindingFlags.Static;
            }

            // The flags omit Instance, so for non-enum types no fields are returned and only
            // properties become members.
            foreach (var field in type.GetFields(bindingFlags))
            {
                yield return field;
            }
        }

        /// <summary>
        /// Scans an assembly for types with a <see cref="TypeMetadataAttribute"/>.
        /// </summary>
        /// <param name="assembly">The assembly to scan.</param>
        /// <returns>All types in an assembly with <see cref="TypeMetadataAttribute"/>.</returns>
        private static IEnumerable<Type> GetTypes(Assembly assembly)
        {
            var typesInAssembly = assembly.GetTypes().Where(x => x.HasAttribute<TypeMetadataAttribute>()).ToList();
            // Interfaces carrying the attribute are added even when declared in another assembly,
            // and Distinct removes those shared by several classes.
            return typesInAssembly.Concat(typesInAssembly.SelectMany(x => x.GetInterfaces().Where(i => i.HasAttribute<TypeMetadataAttribute>()))).Distinct();
        }

        /// <summary>
        /// Gets the current localized string.
        /// </summary>
        /// <param name="localizerService">Current <see cref="ILocalizationService"/> or <c>null</c>.</param>
        /// <param name="key">The key for the <see cref="LocalizableString"/>.</param>
        /// <param name="defaultValue">The localized string.</param>
        /// <param name="fallback">Fallback string if the localized string could not be computed.</param>
        /// <returns>A <see cref="LocalizableString"/> with the provided strings.</returns>
        private static LocalizableString GetLocalizableString(ILocalizationService? localizerService, string key, string? defaultValue, LocalizableString? fallback = null)
        {
            LocalizableString result;
            if (localizerService != null)
            {
                // The string is built for the culture current at creation; later changes arrive
                // only through SetCulture.
                result = new LocalizableStringByService(localizerService, defaultValue, key, LocalizationService.CurrentCulture);
            }
            else
            {
                result = new ConstLocalizableString(defaultValue ?? string.Empty);
            }

            if (fallback != null)
            {
                // The fallback wraps whatever was built, so a short label with no localized value
                // falls back to the label.
                result = new FallbackLocalizableString(result, fallback);
            }

            return result;
        }

        /// <summary>
        /// Creates metadata for a <see cref="Type"/> and all it's members.
        /// </summary>
        /// <param name="type">The type to create metadata for.</param>
        /// <returns>The created <see cref="TypeMetadata"/>.</returns>
        private TypeMetadata CreateMetadataWithMembers(Type type)
        {
            var typeMetadata = CreateMetadata(type);

            foreach (var member in GetMembers(type))
            {
                var memberMetadata = CreateMetadata(member);

                typeMetadata.MembersByMemberInfo.Add(member, memberMetadata);

                // One owner reference among the members is enough to mark the whole type as owned.
                if (memberMetadata.IsOwnerReference)
                {
                    typeMetadata.IsOwned = true;
                }
            }

            return typeMetadata;
        }

        private TypeMetadata CreateMetadataWithMembers(Type type, bool setReferences)
        {
            // Members are scanned only for attributed types; others are returned without members
            // and without being cached.
            if (type.HasAttribute<TypeMetadataAttribute>())
            {
                var typeMetadata = this.CreateMetadataWithMembers(type);
                this.AddToCache(typeMetadata);

                if (setReferences)
                {
                    // Only single-type requests resolve references at once; batch adds pass false
                    // and resolve them together afterwards.
                    this.SetReferenceMetadata(new[] { typeMetadata });
                }

                return typeMetadata;
            }

            Log.Warning("Type '{type}' has no {attribute}. Members are not scanned.", type.Name, nameof(TypeMetadataAttribute));
            return CreateMetadata(type);
        }

        /// <summary>
        /// Creates <see cref="TypeMetadata"/> for a type.
        /// </summary>
        /// <param name="type">Any <see cref="Type"/> to create metadata for.</param>
        /// <returns>The created <see cref="TypeMetadata"/>.</returns>
        private TypeMetadata CreateMetadata(Type type)
        {
            var typeMetadata = new TypeMetadata(type);

            var attribute = type.GetCustomAttribute<TypeMetadataAttribute>();
            if (attribute != null)
            {
                // The key "label" is lower case, unlike the other keys built from property names;
                // changing it breaks existing translation entries.
                typeMetadata.Label = GetLocalizableString(type, "label", attribute.Label);
                typeMetadata.PluralLabel = GetLocalizableString(type, nameof(Metadata.TypeMetadata.PluralLabel), attribute.PluralLabel);
                typeMetadata.ShortLabel = GetLocalizableString(type, nameof(Metadata.TypeMetadata.ShortLabel), attribute.ShortLabel, typeMetadata.Label);
                typeMetadata.Description = GetLocalizableString(type, nameof(Metadata.TypeMetadata.Description), attribute.Description);

                if (attribute.IsVisible)
                {
                    typeMetadata.VisibilityConditions.Conditions.Add(ConstCondition.TrueCondition);
                }
            }

            // Entity status is also taken from interfaces, so a class implementing an attributed
            // interface counts as an entity.
            typeMetadata.IsEntity = type.HasAttribute<EntityAttribute>() || type.GetInterfaces().Any(x => x.HasAttribute<EntityAttribute>());

            return typeMetadata;
        }

        /// <summary>
        /// Creates <see cref="MemberMetadata"/> for a member.
        /// </summary>
        /// <param name="memberInfo">The underlying metadata.</param>
        /// <returns>The created <see cref="MemberMetadata"/>.</returns>
        private MemberMetadata CreateMetadata(MemberInfo memberInfo)
        {
            MemberMetadata memberMetadata;
            var isReadOnly = false;
            if (memberInfo is PropertyInfo propertyInfo)
            {
                memberMetadata = new PropertyMetadata(propertyInfo);
                isReadOnly = !propertyInfo.CanWrite;
                // Collections are never inferred as required, and only non-nullable reference
                // properties are; a Required attribute can still override this below.
                memberMetadata.IsRequired = !propertyInfo.PropertyType.IsGenericEnumerable() && propertyInfo.IsNonNullableReferenceType();
            }
            else if (memberInfo is FieldInfo fieldInfo)
            {
                memberMetadata = new FieldMetadata(fieldInfo);
                isReadOnly = fieldInfo.IsInitOnly;
            }
            else
            {
                throw new ArgumentException(Localizer.Localize("MemberInfo is not supported"), nameof(memberInfo));
            }

            foreach (var attribute in memberInfo.GetCustomAttributes())
            {
                switch (attribute)
                {
                    case MemberMetadataAttribute memberMetadataAttribute:
                        memberMetadata.Label = GetLocalizableString(memberInfo, "label", memberMetadataAttribute.Label);
                        memberMetadata.ShortLabel = GetLocalizableString(memberInfo, nameof(memberMetadata.ShortLabel), memberMetadataAttribute.ShortLabel, memberMetadata.Label);
                        memberMetadata.Description = GetLocalizableString(memberInfo, nameof(memberMetadata.Description), memberMetadataAttribute.Description);

                        if (memberMetadataAttribute.IsVisible)
                        {
                            memberMetadata.VisibilityConditions.Conditions.Add(ConstCondition.TrueCondition);
                        }

                        memberMetadata.IsReadonly = memberMetadataAttribute.IsReadonly;

                        memberMetadata.IsOwner = memberMetadataAttribute.IsOwner;

                        break;
                    case OwnerAttribute:
                        memberMetadata.IsOwnerReference = true;
                        break;
                    case RequiredAttribute:
                        memberMetadata.IsRequired = true;
                        break;
                }
            }

            // This runs after the attributes, so a member without a setter stays read-only even
            // when its attribute says false.
            if (isReadOnly)
            {
                memberMetadata.IsReadonly = true;
            }

            if (memberMetadata.MemberType.HasAttribute<ComplexTypeAttribute>())
            {
                memberMetadata.IsComplexType = true;
                // A complex type is always owned, overriding an IsOwner of false set by the
                // attribute.
                memberMetadata.IsOwner = true;
            }

            if (memberInfo.DeclaringType!.IsEnum)
            {
                // Only enum fields reach here, since enum types expose no properties, so the cast
                // is valid and null stands for the static target.
                memberMetadata.ConstantValue = ((FieldInfo)memberInfo).GetValue(null);
            }

            return memberMetadata;
        }

        /// <summary>
        /// Gets the type metadata for a type without checking if <see cref="TypeMetadataAttribute"/> is present.
        /// </summary>
        /// <param name="type">The type to get the metadata for.</param>
        /// <returns>The type metadata.</returns>
        private TypeMetadata GetMetadataWithoutAttribute(Type type)
        {
            if (!this.typeCache.TryGetValue(type, out var typeMetadata))
            {
                // Unlike GetMetadata, this caches types without the attribute too, and their
                // references are never resolved.
                typeMetadata = this.CreateMetadataWithMembers(type);
                this.AddToCache(typeMetadata);
            }

            return typeMetadata;
        }

        /// <summary>
        /// Adds all members of an interface to the type.
        /// </summary>
        private void AddMembersOfInterfaces()
        {
            foreach (var cacheEntry in typeCache)
            {
                var interfaces = cacheEntry.Key.GetInterfaces();
                foreach (var interfaceType in interfaces)
                {
                    if (this.typeCache.TryGetValue(interfaceType, out var interfaceMetadata))
                    {
                        foreach (var interfaceTypeMember in interfaceMetadata.MembersByMemberInfo)
                        {
                            // The indexer overwrites existing entries, so the interface's member
                            // metadata object is shared with every type implementing it.
                            cacheEntry.Value.MembersByMemberInfo[interfaceTypeMember.Key] = interfaceTypeMember.Value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets metadata for references.
        /// </summary>
        /// <param name="types">The types to set the references for.</param>
        private void SetReferenceMetadata(IEnumerable<TypeMetadata> types)
        {
            // ToList takes a snapshot first, because creating referenced types below adds to the
            // cache while the loop runs.
            foreach (var memberMetadata in types.SelectMany(x => x.Members).ToList())
            {
                var referencedType = memberMetadata.MemberType;
                if (memberMetadata.MemberType.IsGenericEnumerable())
                {
                    memberMetadata.IsCollection = true;
                    // Collection types with more than one generic argument, such as dictionaries,
                    // keep their own type as the referenced type.
                    var genericArguments = memberMetadata.MemberType.GetGenericArguments();
                    referencedType = genericArguments.Length == 1 ? genericArguments[0] : referencedType;
                }

                // Lookup uses the unwrapped type only after a miss, so Nullable<T> is resolved on
                // a second lookup through T.
                if (!typeCache.TryGetValue(referencedType, out var referencedMetadata))
                {
                    if (referencedType.IsGenericTypeOf(typeof(Nullable<>)))
                    {
                        referencedType = referencedType.GetGenericArguments()[0];
                    }

                    if (referencedType.HasAttribute<TypeMetadataAttribute>() && !typeCache.TryGetValue(referencedType, out referencedMetadata))
                    {
                        // This recurses through SetReferenceMetadata, and each type is cached
                        // before its references are resolved, so reference cycles end.
                        referencedMetadata = this.CreateMetadataWithMembers(referencedType, true);
                    }
                }

                if (referencedMetadata != null)
                {
                    memberMetadata.MemberTypeMetadata = referencedMetadata;
                    referencedMetadata.ReferencingMembersList.Add(memberMetadata);

                    // Enum members get MemberTypeMetadata but keep ReferenceType at its default.
                    if (!referencedMetadata.Type.IsEnum)
                    {
                        memberMetadata.ReferenceType = memberMetadata.IsCollection ? Metadata.ReferenceType.Multiple : Metadata.ReferenceType.Single;
                    }
                }
            }
        }

        /// <summary>
        /// Adds a <see cref="TypeMetadata"/> to the internal cache.
        /// </summary>
        /// <param name="typeMetadata">The type metadata to add.</param>
        private void AddToCache(TypeMetadata typeMetadata)
        {
            // The indexer replaces any earlier entry, but TypeAdded is still raised, so
            // subscribers can see the same type more than once.
            typeCache[typeMetadata.Type] = typeMetadata;
            this.TypeAdded?.Invoke(this, new ValueEventArgs<TypeMetadata>(typeMetadata));
        }

        /// <summary>
        /// Gets the current localized string.
        /// </summary>
        /// <param name="type">Current <see cref="Type"/>.</param>
        /// <param name="metadataProperty">The underlying metadata property.</param>
        /// <param name="defaultValue">The default value for the localization.</param>
        /// <param name="fallback">Fallback string if the localized string could not be computed.</param>
        /// <returns>A <see cref="LocalizableString"/> with the provided strings.</returns>
        private LocalizableString GetLocalizableString(Type type, string metadataProperty, string? defaultValue, LocalizableString? fallback = null)
        {
            // Example: type Shop.Order with PluralLabel gives the key
            // "$key:Shop.Order.PluralLabel".
            var key = "$key:" + type.FullName + "." + metadataProperty;
            return GetLocalizableString(this.localizationServiceFactory?.ForAssemblyOf(type), key, defaultValue, fallback);
        }

        /// <summary>
        /// Gets the current localized string.
        /// </summary>
        /// <param name="member">Current <see cref="MemberInfo"/>.</param>
        /// <param name="metadataProperty">The underlying metadata property.</param>
        /// <param name="defaultValue">The default value for the localization.</param>
        /// <param name="fallback">Fallback string if the localized string could not be computed.</param>
        /// <returns>A <see cref="LocalizableString"/> with the provided strings.</returns>
        private LocalizableString GetLocalizableString(MemberInfo member, string metadataProperty, string? defaultValue, LocalizableString? fallback = null)
        {
            // Example: member Name on Shop.Order with Description gives the key
            // "$key:Shop.Order.Name.Description".
            var key = $"$key:{member.DeclaringType!.FullName}.{member.Name}.{metadataProperty}";
            return GetLocalizableString(this.localizationServiceFactory?.ForAssemblyOf(member.DeclaringType), key, defaultValue, fallback);
        }

        /// <summary>
        /// Event handler for <see cref="LocalizationService.CurrentCultureChanged"/>. Sets the new language in all metadata objects.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event args <see cref="EventArgs"/>.</param>
        private void LocalizationService_CurrentCultureChanged(object? sender, EventArgs e)
        {
            foreach (var typeMetadata in this.typeCache.Values)
            {
                typeMetadata.SetCulture(LocalizationService.CurrentCulture);
            }
        }
    }
}
