using System;
using System.Collections.Generic;
using System.Globalization;
using Evvovio.Core;
using Evvovio.Core.Conditions;
using Evvovio.Core.Localization;

namespace Evvovio.Metadata
{
    /// <summary>
    /// Base metadata for objects.
    /// </summary>
    public abstract class MetadataBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MetadataBase"/> class.
        /// </summary>
        /// <param name="name">The name of the object.</param>
        protected MetadataBase(string name)
        {
            // Name is not checked here; MemberMetadata and TypeMetadata validate it before it
            // reaches this constructor.
            this.Name = name;
        }

        /// <summary>
        /// Gets <see cref="Attribute"/>s for the metadata.
        /// </summary>
        public abstract IEnumerable<Attribute> Attributes { get; }

        /// <summary>
        /// Gets or sets the label for the object.
        /// Can contain a format string with the key for localization.
        /// </summary>
        public LocalizableString Label { get; set; } = ConstLocalizableString.Empty;

        /// <summary>
        /// Gets the name of the object.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets or sets the short label for the object.
        /// Can contain a format string with the key for localization.
        /// </summary>
        public LocalizableString ShortLabel { get; set; } = ConstLocalizableString.Empty;

        /// <summary>
        /// Gets or sets the description for the object.
        /// Can contain a format string with the key for localization.
        /// </summary>
        public LocalizableString Description { get; set; } = ConstLocalizableString.Empty;

        /// <summary>
        /// Gets the visibility condition for the object.
        /// </summary>
        public AndCondition VisibilityConditions { get; } = new AndCondition(false);

        /// <summary>
        /// Is <c>true</c> if visible, <c>false</c> otherwise.
        /// </summary>
        public bool IsVisible => this.VisibilityConditions.State;

        /// <summary>
        /// Sets a new language.
        /// </summary>
        /// <param name="cultureInfo">New language to set.</param>
        internal virtual void SetCulture(CultureInfo cultureInfo)
        {
            // A label set to null through the public setter is skipped rather than causing a
            // failure when the language changes.
            this.Label?.SetDefaultCulture(cultureInfo);
            this.ShortLabel?.SetDefaultCulture(cultureInfo);
            this.Description?.SetDefaultCulture(cultureInfo);
        }
    }
}
