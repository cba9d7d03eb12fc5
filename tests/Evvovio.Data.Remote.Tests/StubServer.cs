/*
 * Acts as the HttpMessageHandler behind the test HttpClient and answers requests in memory. Each
 * body is buffered and read with fresh JsonOptions that hold the server-side CommitData and
 * Expression deserializers. A request to /crud/commit is stored as LastCommit and answered with
 * the settable CommitResult and status. Any other path is read as a query expression and run over
 * the items with LINQ to Objects. The result is written back with the same TestJsonSerializer.
 */
using System.Buffers;
using System.Collections;
using System.Linq.Expressions;
using System.Net;
using Evvovio.Data.Remote.Json;
using Evvovio.Data.TypeMapping;

namespace Evvovio.Data.Remote.Tests;

/// <summary>
/// Answers crud/query and crud/commit in-process as QueryController and CommitController do on the
/// wire: the body is read with the server's deserializers, the query runs over in-memory items.
/// </summary>
public sealed class StubServer : HttpMessageHandler
{
    private readonly TestJsonSerializer serializer = new();
    private readonly ServerContext context;

    public StubServer(ITypeMapping typeMapping, params ITestItem[] items)
    {
        TypeMapping = typeMapping;
        context = new ServerContext(items);
    }

    public ITypeMapping TypeMapping { get; }

    public Expression LastExpression { get; private set; }

    public CommitData LastCommit { get; private set; }

    public CommitResult CommitResult { get; set; } = new();

    public HttpStatusCode CommitStatus { get; set; } = HttpStatusCode.OK;

    /// <summary>
    /// Reads a query as QueryController does.
    /// </summary>
    public Expression ReadQuery(Stream body) => LastExpression = serializer.Deserialize<Expression>(body, Options());

    /// <summary>
    /// New options are built on every call, so converter instances bound to TypeMapping and the
    /// server context are not shared between requests.
    /// </summary>
    private JsonOptions Options() => new()
    {
        DeserializationConverters = { new CommitDataDeserializer(TypeMapping), new ExpressionDeserializer(TypeMapping, context) },
        SerializationConverters = { new CommitResultSerializer() },
    };

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Copying leaves the position at the end, and rewinding lets the deserializer read the
        // whole body.
        var body = new MemoryStream();
        await request.Content!.CopyToAsync(body, cancellationToken);
        body.Position = 0;
        var options = Options();

        object result;
        var status = HttpStatusCode.OK;
        if (request.RequestUri!.AbsolutePath == "/crud/commit")
        {
            LastCommit = serializer.Deserialize<CommitData>(body, options);
            result = CommitResult;
            status = CommitStatus;
        }
        else
        {
            var expression = ReadQuery(body);
            // ServerContext ignores the type and returns every item, so queries run over A, B and
            // C.
            var queryable = context.Query(typeof(ITestItem));
            // A query typed as an IQueryable, such as a Where, is run through CreateQuery and
            // copied into a List of its element type so a list is written back. A scalar query
            // such as Count or Any goes through Execute and its value is returned as is.
            result = typeof(IQueryable).IsAssignableFrom(expression.Type)
                ? Activator.CreateInstance(typeof(List<>).MakeGenericType(expression.Type.GetGenericArguments()[0]), queryable.Provider.CreateQuery(expression))
                : queryable.Provider.Execute(expression);
        }

        var buffer = new ArrayBufferWriter<byte>();
        serializer.Serialize(result, buffer, options);
        // The status is CommitStatus only for commits; queries are answered with 200.
        return new HttpResponseMessage(status) { Content = new ByteArrayContent(buffer.WrittenSpan.ToArray()) };
    }

    /// <summary>
    /// The server's data context: queries and finds over the given items.
    /// </summary>
    private sealed class ServerContext : IDataContext
    {
        private readonly List<ITestItem> items;

        public ServerContext(IEnumerable<ITestItem> items) => this.items = items.ToList();

        public event EventHandler<BeforeSaveEventArgs> Saving;

        public event EventHandler<SaveEventArgs> Saved;

        public IChangeTracker ChangeTracker => throw new NotSupportedException();

        /// <summary>
        /// Every type gets the same list of items.
        /// </summary>
        public IQueryable Query(Type type) => items.AsQueryable();

        public IQueryable<T> Query<T>() => (IQueryable<T>)Query(typeof(T));

        /// <summary>
        /// Only Id is compared; First throws when no item matches.
        /// </summary>
        public object FindById(object id, Type type) => items.First(x => x.Id.Equals(id));

        public T FindById<T>(object id) where T : class => (T)FindById(id, typeof(T));

        public Task<T> FindByIdAsync<T>(object id, CancellationToken cancellationToken = default) where T : class => Task.FromResult(FindById<T>(id));

        public Task<object> FindByIdAsync(object id, Type type, CancellationToken cancellationToken = default) => Task.FromResult(FindById(id, type));

        /// <summary>
        /// The writing and tracking members all throw NotSupportedException.
        /// </summary>
        public void Add(object entity) => throw new NotSupportedException();

        public void Attach(object entity) => throw new NotSupportedException();

        public void Update(object entity) => throw new NotSupportedException();

        public void UpdateRange(IEnumerable entities) => throw new NotSupportedException();

        public void Delete(object entity) => throw new NotSupportedException();

        public void DeleteRange(IQueryable entities) => throw new NotSupportedException();

        public T Create<T>() => throw new NotSupportedException();

        public T CreateDetached<T>() => throw new NotSupportedException();

        public void SaveChanges() => throw new NotSupportedException();

        public void SaveChanges(bool writeBack) => throw new NotSupportedException();

        public Task SaveChangesAsync(CancellationToken cancellationToken = default) => throw new NotSupportedException();

        public Task SaveChangesAsync(bool writeBack, CancellationToken cancellationToken = default) => throw new NotSupportedException();

        public void Dispose()
        {
        }
    }
}
