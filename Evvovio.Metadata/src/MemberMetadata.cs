using System;
using System.Reflection;
using Evvovio.Core;

namespace Evvovio.Metadata
{
    /// <summary>
    /// Base metadata for a member (a property or a field).
    /// </summary>
    public abstract class MemberMetadata : MetadataBase
    {
        /// <summary>
        /// Gets the underlying <see cref="MemberInfo"/> of the member.
        /// </summary>
        public abstract MemberInfo MemberInfo { get; }

        /// <summary>
        /// Gets the current value for the member for a specific object.
        /// </summary>
        /// <param name="instance">The object to get the member value from.</param>
        /// <returns>The value of the member of the object.</returns>
        public abstract object? GetValue(object instance);

        /// <summary>
        /// Set the member for a specific object to a specific value.
        /// </summary>
        /// <param name="instance">The object to set the value for.</param>
        /// <param name="value">The value to set.</param>
        public abstract void SetValue(object instance, object? value);

        /// <summary>
        /// Initializes a new instance of the <see cref="MemberMetadata"/> class.
        /// </summary>
        /// <param name="memberName">The name of the member.</param>
        /// <param name="memberType">The type of the member.</param>
        /// <param name="declaringType">The type declaring the member.</param>
        protected MemberMetadata(string memberName, Type memberType, Type declaringType) : base(ArgumentGuard.ThrowIfNullOrEmpty(memberName, nameof(memberName)))
        {
            // The base constructor has already rejected an empty name, so only the two types
            // remain to be checked here.
            ArgumentGuard.ThrowIfNull(memberType, nameof(memberType));
            ArgumentGuard.ThrowIfNull(declaringType, nameof(declaringType));

            // MemberType is kept exactly as declared, so int? stays Nullable<int> here even though
            // reference lookup unwraps it later.
            this.MemberType = memberType;
            this.DeclaringType = declaringType;
            // Reference types and Nullable<T> count as nullable; plain value types do not.
            // Example: int gives false, int? and string give true.
            this.IsNullable = !memberType.IsValueType || (memberType.IsGenericType && memberType.GetGenericTypeDefinition() == typeof(Nullable<>));
        }

        /// <summary>
        /// Gets the member type.
        /// </summary>
        public Type MemberType { get; }

        /// <summary>
        /// Gets the declaring type.
        /// </summary>
        public Type DeclaringType { get; }

        /// <summary>
        /// Gets <see cref="TypeMetadata"/> for the member type (if it exists).
        /// </summary>
        public TypeMetadata? MemberTypeMetadata { get; protected internal set; }

        /// <summary>
        /// Gets a value indicating whether the member is a collection.
        /// </summary>
        public virtual bool IsCollection { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether the member is a complex type.
        /// </summary>
        public virtual bool IsComplexType { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether the member reference another type and
        /// if yes one or multiple references.
        /// </summary>
        public ReferenceType ReferenceType { get; internal set; }

        /// <summary>
        /// Gets or sets a value indicating whether the member is read only.
        /// </summary>
        public bool IsReadonly { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the member is required.
        /// </summary>
        public bool IsRequired { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the member is owned by the declared type.
        /// </summary>
        public bool IsOwner { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether the member is a owner reference.
        /// </summary>
        public bool IsOwnerReference { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether the member could be null.
        /// </summary>
        public bool IsNullable { get; }

        /// <summary>
        /// Gets or sets <see cref="MemberMetadata"/> for the member in the other type (if bidirectional).
        /// </summary>
        public MemberMetadata? BackReference { get; set; }

        /// <summary>
        /// Gets or sets a constant value that should be use instead of the actual value.
        /// </summary>
        public object? ConstantValue { get; set; }
    }
}
