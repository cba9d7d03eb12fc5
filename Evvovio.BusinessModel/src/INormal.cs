/*
 * Lists cached, read-by-default Art codes of up to 5 characters, each with a Text of up to 50. The
 * Lookup attribute names Text as its field.
 */
using System.Linq.Expressions;
using Evvovio.Metadata.Attributes;
using Evvovio.Security;
using Evvovio.Security.Model;
using Evvovio.Validation;
using Evvovio.Core;

namespace Evvovio.BusinessModel
{
    /// <summary>
    /// Die 'normalen' Leistungen.
    /// </summary>
    [Entity(IsCached=true)]
    [DefaultDataRights(DataAction.Read)]
    [Lookup("Text")]
    public interface INormal
    {
        int Id { get; }

        [StringLength(5)]
        string Art { get; set; }

        [StringLength(50)]
        string Text { get; set; }
    }
}
