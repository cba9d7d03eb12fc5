using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evvovio.Core;
using Evvovio.Core.Extensions;
using Evvovio.Core.Localization;

namespace Evvovio.Metadata
{
    /// <summary>
    /// Metadata for a data type (e.g. a class, a struct or an interface).
    /// </summary>
    public class TypeMetadata : MetadataBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TypeMetadata"/> class.
        /// </summary>
        /// <param name="type">The underlying type.</param>
        public TypeMetadata(Type type) : base(ArgumentGuard.ThrowIfNull(type, nameof(type)).Name)
        {
            // Name is the short type name, so types with the same name in different namespaces
            // share it; the cache is keyed by Type instead.
            this.Type = type;
            // Attributes are captured once and include inherited ones.
            this.Attributes = type.GetCustomAttributes(true).Cast<Attribute>().ToList();
        }

        /// <summary>
        /// Gets the plural label.
        /// </summary>
        public LocalizableString PluralLabel { get; set; } = ConstLocalizableString.Empty;

        /// <summary>
        /// Gets the underlying <see cref="System.Type"/>.
        /// </summary>
        public Type Type { get; }

        /// <summary>
        /// Gets a value indicating whether the <see cref="Type"/> is an entity.
        /// If <c>true</c> inherited types are automatically added to the <see cref="IMetadataService"/>.
        /// </summary>
        public bool IsEntity { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether the <see cref="Type"/> is owned by another.
        /// </summary>
        public bool IsOwned { get; internal set; }

        /// <summary>
        /// Gets <see cref="MemberMetadata"/> for members referencing this type.
        /// </summary>
        public IEnumerable<MemberMetadata> ReferencingMembers => this.ReferencingMembersList;

        /// <summary>
        /// Gets a list of <see cref="MemberMetadata"/> for members to avoid casting.
        /// </summary>
        internal IList<MemberMetadata> ReferencingMembersList { get; } = new List<MemberMetadata>();

        /// <summary>
        /// Gets a all properties of the type.
        /// </summary>
        public IEnumerable<MemberMetadata> Members => this.MembersByMemberInfo.Values;

        /// <summary>
        /// Gets a <see cref="Dictionary{TKey,TValue}"/> to a contained <see cref="MemberMetadata"/> by <see cref="MemberInfo"/>.
        /// <remarks>Same as <see cref="Members"/> but avoids casting</remarks>
        /// </summary>
        internal IDictionary<MemberInfo, MemberMetadata> MembersByMemberInfo { get; } = new Dictionary<MemberInfo, MemberMetadata>();

        /// <summary>
        /// Gets <see cref="Attribute"/>s for the member.
        /// </summary>
        public override IEnumerable<Attribute> Attributes { get; }

        /// <summary>
        /// Gets the <see cref="MemberMetadata"/> for a <see cref="MemberInfo"/>.
        /// </summary>
        /// <param name="memberInfo">Underlying <see cref="MemberInfo"/> to search for.</param>
        /// <returns>The found <see cref="MemberMetadata"/> or <c>null</c>.</returns>
        public MemberMetadata? GetMember(MemberInfo memberInfo)
        {
            ArgumentGuard.ThrowIfNull(memberInfo, nameof(memberInfo));

            // A missing entry gives null rather than an exception.
            this.MembersByMemberInfo.TryGetValue(memberInfo, out var memberMetadata);

            return memberMetadata;
        }

        /// <summary>
        /// Sets a new language.
        /// </summary>
        /// <param name="cultureInfo">New language to set.</param>
        internal override void SetCulture(System.Globalization.CultureInfo cultureInfo)
        {
            // Members are updated after the type's own labels; interface members shared across
            // types are updated once for each type that holds them.
            base.SetCulture(cultureInfo);
            this.PluralLabel?.SetDefaultCulture(cultureInfo);
            this.Members.ForEach(x => x.SetCulture(cultureInfo));
        }
    }
}
