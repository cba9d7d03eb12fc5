/*
 * Holds optional expressions converting values between a property type and a database type.
 */
using System;
namespace Evvovio.CodeGeneration;

using System.Linq.Expressions;

public class ConversionDescription
{
    public Expression? ToDatabase { get; init; }

    public Expression? FromDatabase { get; init; }

    public Type? DatabaseType { get; init; }

    public Type? PropertyType { get; init; }
}
