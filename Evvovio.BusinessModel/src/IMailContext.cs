/*
 * Declares a data context that must be disposed and exposes the dispatch entries as a queryable
 * set.
 */
using System;
using System.Linq;
using Evvovio.Data;
using Evvovio.Core;

namespace Evvovio.BusinessModel
{
    public interface IMailContext : IDataContext, IDisposable
    {
        IQueryable<IDataDispatchEntry> DispatchEntries { get; }
    }
}
