namespace Evvovio.CodeGeneration;

/// <summary>Describes the join table of a many to many relationship.</summary>
public class ManyToManyDescription
{
    public string TableName { get; set; }

    public string FirstColumnName { get; set; }

    public string SecondColumnName { get; set; }
}
