using System;
using Evvovio.Metadata.Attributes;
using Evvovio.Security;
using Evvovio.Security.Model;

namespace Evvovio.BusinessModel
{
    #region ...
    /// <summary>
    /// dieses InterfaceEntity/ "IVersionTabellen" beinhaltet die aktuelle Version für das internationale Tarifupdate
    /// </summary>
    [Entity]
    [HasNoDataRights(IsReadonly=true)]
    public interface IVersionTabellen
    {
        /// <summary>
        /// Read-only with no data rights; this holds the tariff table version for each locale.
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Version holds at most 5 characters.
        /// </summary>
        [StringLength(5)]
        string Version { get; set; }

        /// <summary>
        /// Locale is nullable, so a version may be recorded without a locale.
        /// </summary>
        Locale? Locale { get; set; }
    };
    #endregion
}
