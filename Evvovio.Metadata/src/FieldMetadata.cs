using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evvovio.Core;
using Evvovio.Core.Extensions;

namespace Evvovio.Metadata
{
    /// <summary>
    /// Metadata for a field.
    /// </summary>
    public class FieldMetadata : MemberMetadata
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FieldMetadata"/> class.
        /// </summary>
        /// <param name="fieldInfo">The underlying field.</param>
        public FieldMetadata(FieldInfo fieldInfo) : base(ArgumentGuard.ThrowIfNull(fieldInfo, nameof(fieldInfo)).Name, fieldInfo.FieldType, fieldInfo.DeclaringType!)
        {
            // The instance is stored as passed, so FieldInfo keeps the declaring-type field even
            // when values are read from a derived object.
            this.FieldInfo = fieldInfo;
            // Attributes are captured once here with inheritance included, so later attribute
            // changes are not seen and repeated reads cost no reflection.
            this.Attributes = fieldInfo.GetCustomAttributes(true).Cast<Attribute>().ToList();
        }

        /// <summary>
        /// Gets <see cref="FieldInfo"/>.
        /// </summary>
        public FieldInfo FieldInfo { get; }

        /// <summary>
        /// Gets the underlying <see cref="MemberInfo"/> of the field.
        /// </summary>
        public override MemberInfo MemberInfo => this.FieldInfo;

        /// <summary>
        /// Gets all <see cref="Attribute"/>s of the underlying field.
        /// </summary>
        public override IEnumerable<Attribute> Attributes { get; }

        /// <summary>
        /// Gets the current value for the field for a specific object.
        /// </summary>
        /// <param name="instance">The object to get the member value from.</param>
        /// <returns>The value of the member of the object.</returns>
        public override object? GetValue(object instance)
        {
            // For static fields such as enum members the instance is ignored by reflection, so
            // null may be passed.
            return this.FieldInfo.GetValue(instance);
        }

        /// <summary>
        /// Set the field for a specific object to a specific value.
        /// </summary>
        /// <param name="instance">The object to set the value for.</param>
        /// <param name="value">The value to set.</param>
        public override void SetValue(object instance, object? value)
        {
            // Readonly fields are still written by reflection here; IsReadonly is metadata only
            // and is not enforced.
            this.FieldInfo.SetValue(instance, value);
        }
    }
}
