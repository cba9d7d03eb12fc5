/*
 * These tests send LINQ queries and saves through a RemoteContext, whose HttpTransportHandler
 * posts them over an HttpClient that the StubServer handles in memory. The checks look at what
 * comes back and at what the server read. The constructor shares one InterfaceClassMapper between
 * client and server and seeds the server with A, B and C. xUnit builds a new instance for each
 * test, so settings such as CommitStatus do not carry over to the next test. Two tests serialize a
 * query expression with TestJsonSerializer themselves and pass the stream to server.ReadQuery, so
 * they can inspect the tree the server rebuilt or see it throw.
 */
using System.Linq.Expressions;
using System.Net;
using Evvovio.Data.Remote.Json;
using Evvovio.Data.Extensions;
using Evvovio.Data.TypeMapping;
using Evvovio.Metadata;
using Evvovio.Validation;

namespace Evvovio.Data.Remote.Tests;

/// <summary>
/// A remote context talks through HttpTransportHandler to a stub server that reads the requests
/// with the server's deserializers, so each test covers the wire format both ways.
/// </summary>
public class RemoteRoundTripTests
{
    /// <summary>
    /// A is the only item with Nummer above 2 and the only one with a Datum, and B and C both point
    /// to A as Parent. In the Where row, Name == "b" matches B and Nummer &gt; 2 matches A, which
    /// gives ids 1 and 2. Ordering by Nummer gives B(1), C(2), A(3), so the names come back as b,
    /// c, a.
    /// </summary>
    private static readonly TestItem A = new() { Id = 1, Name = "a", Nummer = 3, Datum = new DateTime(2024, 5, 1) };
    private static readonly TestItem B = new() { Id = 2, Name = "b", Nummer = 1, Parent = A };
    private static readonly TestItem C = new() { Id = 3, Name = "c", Nummer = 2, Parent = A };

    /// <summary>
    /// The server is kept in a field so tests can set its commit answer and read LastCommit or
    /// TypeMapping after a call.
    /// </summary>
    private readonly StubServer server;
    private readonly RemoteContext context;

    public RemoteRoundTripTests()
    {
        var mapper = new InterfaceClassMapper();
        // Queries are written against ITestItem, while the server holds TestItem objects. This
        // mapping links the interface to its class on both sides of the wire.
        mapper.RegisterMapping(typeof(ITestItem), typeof(TestItem));
        var model = new RemoteModelDescription();
        // The model registers both the interface and the class as entities, because client
        // expressions use the interface and saved values are the class.
        model.RegisterType(typeof(ITestItem), ModelTypeKind.Entity);
        model.RegisterType(typeof(TestItem), ModelTypeKind.Entity);
        server = new StubServer(mapper, A, B, C);
        // Passing the stub server to the HttpClient constructor makes it the message handler, so
        // requests never reach the network. BaseAddress only gives the request URIs an absolute
        // base.
        var handler = new HttpTransportHandler(new HttpClient(server) { BaseAddress = new Uri("http://127.0.0.1/") }, new TestJsonSerializer(), mapper);
        context = new RemoteContext(mapper, handler, model, null);
    }

    /// <summary>
    /// Each row holds a name for the test display, a query to run against the context's IQueryable,
    /// and its expected result. The query returns a materialized list or scalar, and xUnit's
    /// Assert.Equal compares lists element by element.
    /// </summary>
    public static TheoryData<string, Func<IQueryable<ITestItem>, object>, object> Queries()
    {
        // A is copied into a variable typed ITestItem so the lambda captures it as a closure
        // constant. The server must then turn that constant back into its own entity and compare
        // it with Parent, which matches B and C.
        ITestItem parent = A;
        return new()
        {
            { "Where", q => q.Where(x => x.Name == "b" || x.Nummer > 2).Select(x => x.Id).ToList(), new List<int> { 1, 2 } },
            { "OrderBy", q => q.OrderBy(x => x.Nummer).Select(x => x.Name).ToList(), new List<string> { "b", "c", "a" } },
            { "Select", q => q.Select(x => new { x.Name, Doppelt = x.Nummer * 2 }).ToList().Select(x => x.Name + x.Doppelt).ToList(), new List<string> { "a6", "b2", "c4" } },
            { "Any", q => q.Any(x => x.Name.StartsWith("c")), true },
            { "Count", q => q.Count(x => x.Nummer != 1), 2 },
            { "Max of a date", q => q.Max(x => x.Datum), new DateTime(2024, 5, 1) },
            { "Constant of a mapped entity", q => q.Where(x => x.Parent == parent).Select(x => x.Name).ToList(), new List<string> { "b", "c" } },
        };
    }

    [Theory]
    [MemberData(nameof(Queries))]
    public void Query_shapes_come_back_from_the_server(string shape, Func<IQueryable<ITestItem>, object> query, object expected)
    {
        // In the Select row, only the anonymous projection runs remotely. The string concatenation
        // runs locally after ToList; for example, b with Nummer 1 gives "b" + 2 = "b2".
        Assert.Equal(expected, query(context.Query<ITestItem>()));
    }

    [Fact]
    public async Task Include_reaches_the_server()
    {
        // The resulting tree is Where(Include(root, "Kinder"), x => x.Id == 3), with Include as
        // the inner call.
        var query = context.Query<ITestItem>().Include("Kinder").Where(x => x.Id == 3);
        using var content = await new TestJsonSerializer().CreateExpressionHttpContentAsync(query.Expression, server.TypeMapping);

        // The outer call read back is Where, and its first argument is the Include call.
        var include = (MethodCallExpression)((MethodCallExpression)server.ReadQuery(await content.ReadAsStreamAsync())).Arguments[0];

        Assert.Equal((nameof(DataQueryableExtensions.Include), "Kinder"), (include.Method.Name, ((ConstantExpression)include.Arguments[1]).Value));
        // The server must rebuild Include with ITestItem as its only generic argument, not with
        // the mapped class.
        Assert.Equal(typeof(ITestItem), include.Method.GetGenericArguments().Single());
    }

    [Fact]
    public async Task The_server_refuses_methods_and_query_roots_outside_the_model_and_plain_values()
    {
        // Environment.GetEnvironmentVariable is neither part of the model nor a plain value, so
        // the server must refuse this query when it reads it.
        var query = context.Query<ITestItem>().Where(x => Environment.GetEnvironmentVariable(x.Name) != null);
        using var content = await new TestJsonSerializer().CreateExpressionHttpContentAsync(query.Expression, server.TypeMapping);
        // This is a hand-written root query whose element type is System.String, a type the model
        // does not know.
        var root = """{"$Type":"RootQuery","Type":{"$Id":1,"Name":"String","Namespace":"System","Assembly":"System.Private.CoreLib"}}""";

        // The content is read here with the synchronous ReadAsStream, and the server must throw
        // NotSupportedException for both inputs.
        Assert.Throws<NotSupportedException>(() => server.ReadQuery(content.ReadAsStream()));
        Assert.Throws<NotSupportedException>(() => server.ReadQuery(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(root))));
    }

    [Fact]
    public void Entities_come_back_with_their_references()
    {
        // Parent != null keeps only B and C, which share the parent A.
        var items = context.Query<ITestItem>().Where(x => x.Parent != null).ToList();

        Assert.Equal(new[] { "b", "c" }, items.Select(x => x.Name));
        // The parent is written once and referenced ($Ref) the second time: one instance.
        Assert.Same(items[0].Parent, items[1].Parent);
        // The shared parent arrives with its values, not just as a bare reference.
        Assert.Equal("a", items[0].Parent.Name);
    }

    [Fact]
    public async Task Saving_sends_inserts_updates_of_values_and_collections_and_deletes()
    {
        // The child with Id 11 is created before Attach, so the tracker records it as part of the
        // original state of Kinder.
        var item = new TestItem { Id = 10, Name = "alt", Kinder = { new TestItem { Id = 11 } } };
        // Attach must come before the edits so that Name, Nummer and Kinder are recorded as
        // changes rather than as the starting values.
        context.Attach(item);
        item.Name = "neu";
        item.Nummer = 7;
        item.Kinder.Add(new TestItem { Id = 12 });
        // First() is the child with Id 11, because 12 was appended after it.
        item.Kinder.Remove(item.Kinder.First());
        // This item is only ever added, so the commit must send it as an insert with its value.
        context.Add(new TestItem { Name = "eingefügt" });
        // Item 13 is never attached before Delete, yet the commit must still carry its type name
        // and id.
        context.Delete(new TestItem { Id = 13 });

        await context.SaveChangesAsync(false);

        var commit = server.LastCommit;
        Assert.Equal("eingefügt", Assert.IsType<TestItem>(Assert.Single(commit.InsertOperations).Value).Name);
        var update = Assert.Single(commit.UpdateOperations);
        Assert.Equal(("TestItem", (object)10), (update.TypeName, update.ObjectId));
        // Ordering by PropertyPath puts "Name" before "Nummer", so the values must be "neu" and
        // then 7.
        Assert.Equal(new object[] { "neu", 7 }, update.UpdateValues.OrderBy(x => x.PropertyPath).Select(x => x.Value));
        // Properties holds the PropertyInfo of the concrete TestItem, not of ITestItem.
        Assert.Equal(typeof(TestItem).GetProperty("Name"), update.UpdateValues.Single(x => x.PropertyPath == "Name").Properties.Single());
        var collection = Assert.Single(update.UpdateCollections);
        Assert.Equal("Kinder", collection.PropertyPath);
        // Collection changes travel as ids only: 12 as added and 11 as removed.
        Assert.Equal(new object[] { 12 }, collection.AddedIds);
        Assert.Equal(new object[] { 11 }, collection.RemovedIds);
        var delete = Assert.Single(commit.DeleteOperations);
        Assert.Equal(("TestItem", (object)13), (delete.TypeName, delete.ObjectId));
        // After a successful save, every tracked entity must be back in the Unchanged state.
        Assert.All(((IDataContext)context).ChangeTracker.Entities, x => Assert.Equal(EntityState.Unchanged, x.State));
    }

    [Fact]
    public async Task Validation_errors_of_the_server_reach_the_caller()
    {
        // A BadRequest answer that carries validation errors must surface on the client as a
        // DataValidationException with the same messages.
        server.CommitStatus = HttpStatusCode.BadRequest;
        server.CommitResult.ValidationErrors.Add(new ValidationMessage(ValidationLevel.Error, "Name fehlt", "Name"));
        // An empty new item is added so that SaveChangesAsync has a change to send.
        context.Add(new TestItem());

        var exception = await Assert.ThrowsAsync<DataValidationException>(() => context.SaveChangesAsync());

        var message = Assert.IsType<ValidationMessage>(Assert.Single(exception.ValidationErrors));
        Assert.Equal((ValidationLevel.Error, "Name fehlt", "Name"), (message.Level, message.Message, message.Member));
    }

    [Fact]
    public async Task A_concurrency_error_of_the_server_reaches_the_caller()
    {
        // A BadRequest answer flagged as a concurrency error must surface as a
        // DataSaveConcurrencyException whose message is GeneralError.
        server.CommitStatus = HttpStatusCode.BadRequest;
        server.CommitResult.GeneralError = "geändert";
        server.CommitResult.IsConcurrencyError = true;
        context.Add(new TestItem());

        var exception = await Assert.ThrowsAsync<DataSaveConcurrencyException>(() => context.SaveChangesAsync());

        Assert.Equal("geändert", exception.Message);
    }
}
