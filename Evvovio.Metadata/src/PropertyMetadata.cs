using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evvovio.Core;
using Evvovio.Core.Extensions;

namespace Evvovio.Metadata
{
    /// <summary>
    /// Metadata for a property.
    /// </summary>
    public class PropertyMetadata : MemberMetadata
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyMetadata"/> class.
        /// </summary>
        /// <param name="propertyInfo">The underlying property.</param>
        public PropertyMetadata(PropertyInfo propertyInfo) : base(ArgumentGuard.ThrowIfNull(propertyInfo, nameof(propertyInfo)).Name, propertyInfo.PropertyType, propertyInfo.DeclaringType!)
        {
            // PropertyInfo is kept as declared, so a private setter on a base class shows as not
            // writable here.
            this.PropertyInfo = propertyInfo;
            // Attributes are read once with inheritance included, so overrides also see attributes
            // from base declarations.
            this.Attributes = Attribute.GetCustomAttributes(propertyInfo, true).ToList();
        }

        /// <summary>
        /// Gets <see cref="PropertyInfo"/>.
        /// </summary>
        public PropertyInfo PropertyInfo { get; }

        /// <summary>
        /// Gets the underlying <see cref="MemberInfo"/> of the property.
        /// </summary>
        public override MemberInfo MemberInfo => this.PropertyInfo;

        /// <summary>
        /// Gets all <see cref="Attribute"/>s of the underlying property.
        /// </summary>
        public override IEnumerable<Attribute> Attributes { get; }

        /// <summary>
        /// Gets the current value for the property for a specific object.
        /// </summary>
        /// <param name="instance">The object to get the member value from.</param>
        /// <returns>The value of the member of the object.</returns>
        public override object? GetValue(object instance)
        {
            // The getter runs on the given instance; a null instance on an instance property makes
            // reflection throw.
            return this.PropertyInfo.GetValue(instance);
        }

        /// <summary>
        /// Set the property for a specific object to a specific value.
        /// </summary>
        /// <param name="instance">The object to set the value for.</param>
        /// <param name="value">The value to set.</param>
        public override void SetValue(object instance, object? value)
        {
            ArgumentGuard.ThrowIfNull(instance, nameof(instance));

            // CanWrite is checked first so that writable properties skip the second lookup on the
            // runtime type.
            if (this.PropertyInfo.CanWrite)
            {
                this.PropertyInfo.SetValue(instance, value);
            }
            else
            {
                // private set of parent class
                var propertyOnObject = instance.GetType().GetProperty(this.PropertyInfo.Name);
                // If the property cannot be found, or is ambiguous across the hierarchy and so
                // throws, the write is not made.
                propertyOnObject?.SetValue(instance, value);
            }
        }
    }
}
