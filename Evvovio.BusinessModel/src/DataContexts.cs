/*
 * Plain holder for the type mapping, the serializer and one context factory per data area; every
 * member is settable except Serializer, which is fixed at initialization.
 */
using Evvovio.Data;
using Evvovio.Data.TypeMapping;

namespace Evvovio.BusinessModel;

public class DataContexts
{
    public ITypeMapping EvvovioTypeMapping { get; set; }
    public IDataContextFactory<IEvvovioContext> EvvovioContextFactory { get; set; }
    public IDataContextFactory<IDatenContext> DatenContextFactory { get; set; }
    public IDataContextFactory<ITabellenContext> TabellenContextFactory { get; set; }
    public IDataContextFactory<IMailContext> MailContextFactory { get; set; }
    public object Serializer { get; init; }
}
