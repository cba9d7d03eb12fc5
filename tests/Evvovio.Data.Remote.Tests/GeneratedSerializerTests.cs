/*
 * Generates and loads a model assembly for IKnoten with the JSON serializer code generator, then
 * checks that the generated serializer keeps object identity across a reference cycle. The Lazy
 * builds the assembly once for the class, in a new temporary cache directory. The test reaches the
 * generated Knoten class and GeneratedJsonSerializer by their names in the namespace given to
 * EntityGenerator.
 */
using System.Buffers;
using Evvovio.CodeGeneration;
using Evvovio.CodeGeneration.Remote;
using Evvovio.Data.Remote.Json;
using Evvovio.Metadata.Attributes;

namespace Evvovio.Data.Remote.Tests;

[Entity]
public interface IKnoten
{
    int Id { get; set; }

    string Name { get; set; }

    IKnoten Nachbar { get; set; }

    DateTime? Geändert { get; set; }

    DayOfWeek Tag { get; set; }
}

/// <summary>
/// The serializer that 006 generates for a model, as the server generates it for the business model.
/// </summary>
public class GeneratedSerializerTests
{
    private static readonly Lazy<IJsonSerializer> Serializer = new(() =>
    {
        var builder = new ModelDescriptionBuilder();
        builder.Type<IKnoten>();
        var generator = new EntityGenerator("Remote.Tests.Model", builder.BuildModelDescription()) { CacheDirectory = Directory.CreateTempSubdirectory().FullName };
        generator.CodeProviders.Add(new JsonSerializerCodeGenerator());
        var assembly = generator.GenerateAndLoadAssembly();
        // These names must match the namespace passed to the generator; GetType returns null for a
        // wrong name, and the ! only quiets the compiler.
        return (IJsonSerializer)Activator.CreateInstance(assembly.GetType("Remote.Tests.Model.GeneratedJsonSerializer")!)!;
    });

    [Fact]
    public void A_cycle_is_written_with_references_and_read_back_as_the_same_instances_with_their_values()
    {
        var knotenType = Serializer.Value.GetType().Assembly.GetType("Remote.Tests.Model.Knoten")!;
        var a = (IKnoten)Activator.CreateInstance(knotenType)!;
        var b = (IKnoten)Activator.CreateInstance(knotenType)!;
        (a.Id, a.Name, a.Nachbar, b.Id, b.Name, b.Nachbar) = (1, "a", b, 2, "b", a);
        (a.Geändert, a.Tag) = (new DateTime(2024, 5, 1, 8, 30, 0), DayOfWeek.Friday);
        var buffer = new ArrayBufferWriter<byte>();

        Serializer.Value.Serialize(a, buffer);
        var result = Serializer.Value.Deserialize<IKnoten>(new MemoryStream(buffer.WrittenSpan.ToArray()));

        // The cycle leads back to a, and that second visit is written as a reference; the check
        // expects it to carry id 1.
        Assert.Contains("\"$Ref\":1", System.Text.Encoding.UTF8.GetString(buffer.WrittenSpan));
        Assert.Equal(("a", "b"), (result.Name, result.Nachbar.Name));
        Assert.Same(result, result.Nachbar.Nachbar);
        // b's Geändert was never set, so it must come back as null rather than as a default date.
        Assert.Equal((new DateTime(2024, 5, 1, 8, 30, 0), DayOfWeek.Friday, null), (result.Geändert, result.Tag, result.Nachbar.Geändert));
    }
}
