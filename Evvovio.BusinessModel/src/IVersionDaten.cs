using System;
using Evvovio.Metadata.Attributes;
using Evvovio.Security;
using Evvovio.Security.Model;

namespace Evvovio.BusinessModel
{
    #region ...
    /// <summary>
    /// dieses InterfaceEntity beinhaltet die aktuelle DBVersion für das internationale Datenbankupdate
    /// </summary>
    [Entity]
    [HasNoDataRights(IsReadonly=true)]
    public interface IVersionDaten
    {
        /// <summary>
        /// Read-only rights, and Id has no setter.
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Version holds at most 5 characters.
        /// </summary>
        [StringLength(5)]
        string Version { get; set; }

        /// <summary>
        /// Locale is nullable, so a row may apply to no particular locale.
        /// </summary>
        Locale? Locale { get; set; }

        /// <summary>
        /// Sauberdatum is a nullable date with no time type set.
        /// </summary>
        DateTime? Sauberdatum { get; set; }
    };
    #endregion
}
