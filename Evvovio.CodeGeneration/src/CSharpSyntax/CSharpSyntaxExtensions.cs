/*
 * Extension methods that edit Roslyn syntax. They wrap a property setter's body in a changed-value
 * check, append a typed parameter to a constructor, and turn one argument into an argument list.
 * The setter helper rewrites the accessor and then calls itself on the result, so the block it
 * returns is part of the accessor it returns, and callers must keep editing that accessor.
 */
using System;
using System.Linq;
using Evvovio.Core;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Evvovio.CodeGeneration.CSharpSyntax;

/// <summary>
/// Provides <see cref="CSharpSyntaxNode" />-related extension methods.
/// </summary>
public static class CSharpSyntaxExtensions
{
    /// <summary>
    /// Requires a block body. If no check exists yet, the body also needs a simple assignment
    /// statement, or First throws. Example: set { field = value; Raise(); } becomes set { if
    /// (!object.Equals(field, value)) { field = value; Raise(); } }, and ifBlock is that inner
    /// block.
    /// </summary>
    public static AccessorDeclarationSyntax GetOrInsertUnequalityCheck(
        this AccessorDeclarationSyntax accessorDeclaration, out BlockSyntax ifBlock)
    {
        ArgumentGuard.ThrowIfNull(accessorDeclaration);

        IfStatementSyntax ifStatement = accessorDeclaration.Body!.Statements.FirstOrDefault(x => x.IsKind(SyntaxKind.IfStatement))
            as IfStatementSyntax;

        // The first if statement whose condition is any negation is taken as the existing check,
        // whatever it negates.
        if (ifStatement != null && ifStatement.Condition.IsKind(SyntaxKind.LogicalNotExpression))
        {
            if (ifStatement.Statement is BlockSyntax block)
            {
                ifBlock = block;
                return accessorDeclaration;
            }

            // A single-statement branch is wrapped in a block so the caller always receives a
            // block; the recursive call then returns through the branch above.
            IfStatementSyntax newIfStatement = ifStatement.WithStatement(SyntaxFactory.Block()
                .WithStatements(new SyntaxList<StatementSyntax>(ifStatement.Statement)));

            accessorDeclaration = accessorDeclaration.ReplaceNode(ifStatement, newIfStatement);
            return accessorDeclaration.GetOrInsertUnequalityCheck(out ifBlock);
        }

        // The left side of the first simple assignment is the stored value that the new check
        // compares with the incoming value.
        var assignment = (AssignmentExpressionSyntax)accessorDeclaration.Body.Statements.OfType<ExpressionStatementSyntax>()
            .First(x => x.Expression.IsKind(SyntaxKind.SimpleAssignmentExpression)).Expression;

        ifStatement = SyntaxFactory.IfStatement(
            condition: SyntaxFactory.PrefixUnaryExpression(
                kind: SyntaxKind.LogicalNotExpression,
                operand: SyntaxFactory.InvocationExpression(
                    expression: SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression,
                        SyntaxFactory.PredefinedType(SyntaxFactory.Token(SyntaxKind.ObjectKeyword)),
                        SyntaxFactory.IdentifierName("Equals")),
                    argumentList: SyntaxFactory.ArgumentList(SyntaxFactory.SeparatedList<ArgumentSyntax>(
                        nodesAndTokens: new SyntaxNodeOrToken[]
                        {
                            SyntaxFactory.Argument(assignment.Left),
                            SyntaxFactory.Token(SyntaxKind.CommaToken),
                            SyntaxFactory.Argument(SyntaxFactory.IdentifierName("value"))
                        })))),
            statement: SyntaxFactory.Block().WithStatements(accessorDeclaration.Body.Statements));

        // The body is replaced by a block holding only the new if, and the recursive call finds
        // that if and returns its block.
        accessorDeclaration = accessorDeclaration.ReplaceNode(accessorDeclaration.Body,
            SyntaxFactory.Block(ifStatement));

        return accessorDeclaration.GetOrInsertUnequalityCheck(out ifBlock);
    }

    /// <summary>
    /// Adds a parameter to the specified constructor.
    /// </summary>
    /// <param name="constructorDeclaration">Constructor to add the parameter to.</param>
    /// <param name="parameterName">The parameter name.</param>
    /// <param name="parameterType">The parameter type.</param>
    /// <returns>The modified constructor.</returns>
    public static ConstructorDeclarationSyntax AddParameter(this ConstructorDeclarationSyntax constructorDeclaration,
        string parameterName, Type parameterType)
    {
        ArgumentGuard.ThrowIfNull(constructorDeclaration);
        ArgumentGuard.ThrowIfNull(parameterType);
        ArgumentGuard.ThrowIfNullOrEmpty(parameterName);

        // The parameter goes at the end of the list, and its type is written by its full name,
        // namespace included.
        return constructorDeclaration.AddParameterListParameters(
            SyntaxFactory.Parameter(SyntaxFactory.Identifier(parameterName)).WithType(parameterType.GetTypeSyntax()));
    }

    public static ArgumentListSyntax AsArgumentList(this ArgumentSyntax argument)
    {
        return SyntaxFactory.ArgumentList(SyntaxFactory.SingletonSeparatedList(argument));
    }
}
