/*
 * Rewrites a C# syntax tree so that public properties of classes named in a model description gain
 * data annotation attributes taken from the matching property on that class's data interfaces.
 * ApplyAspect walks the tree with a PropertyRewriter. For each public property, the rewriter finds
 * the reflected interface property, copies its System.ComponentModel.DataAnnotations attributes
 * unchanged, then turns Evvovio validation attributes into Required and StringLength attributes.
 * Default maximum lengths registered through SetDefaultMaximumLengthForString are handed to each
 * rewriter by reference, so they must be set before ApplyAspect runs. Generated attributes are
 * written with full type names, and References lists the assemblies those names resolve against.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Evvovio.Core;
using Evvovio.Core.Localization;

using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis;

using Evvovio.CodeGeneration.CSharpSyntax;
using Evvovio.Metadata.Attributes;

namespace Evvovio.CodeGeneration.EntityFrameworkCore
{
    /// <summary>
    /// Rewrites Evvovio attributes into .NET attributes.
    /// </summary>
    public class EntityFrameworkCoreAttributesAspect : IAspect
    {
        #region Fields

        /// <summary>
        /// Keyed by the exact runtime type of a ValidationSchemaAttribute, because the rewriter
        /// looks values up with attribute.GetType(). A subclass of a registered type therefore
        /// finds no entry.
        /// </summary>
        private readonly Dictionary<Type, int> defaultMaximumLengths = new Dictionary<Type, int>();

        /// <summary>
        /// Shared by every instance; it formats the error messages thrown below with their
        /// placeholder arguments.
        /// </summary>
        private static readonly ILocalizationService Localizer = CodeGeneration.EntityFrameworkCore.Localizer.Instance;

        #endregion

        #region Public methods

        /// <summary>
        /// Both arguments are required. The input tree is not modified, and a new tree holding the
        /// rewritten root is returned.
        /// </summary>
        public SyntaxTree ApplyAspect(SyntaxTree syntaxTree, ModelDescription modelDescription)
        {
            ArgumentGuard.ThrowIfNull(syntaxTree, nameof(syntaxTree));
            ArgumentGuard.ThrowIfNull(modelDescription, nameof(modelDescription));

            SyntaxNode root = syntaxTree.GetRoot();
            // The rewriter stores this dictionary object itself rather than a copy, so it sees
            // every default registered before this call.
            root = new PropertyRewriter(modelDescription, defaultMaximumLengths).Visit(root);
            return SyntaxFactory.SyntaxTree(root);
        }

        /// <summary>
        /// Specifies the maximum length to impose by default for properties marked with a given validation attribute type.
        /// </summary>
        public void SetDefaultMaximumLengthForString<TAttribute>(int maximumLength) where TAttribute : ValidationSchemaAttribute
        {
            // The indexer replaces any earlier value for the same type, so the last call wins.
            defaultMaximumLengths[typeof (TAttribute)] = maximumLength;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Builds one attribute list holding every given attribute, named by its full type name so
        /// the generated code needs no using directive. Constructor arguments are written first, in
        /// reflection order, then named arguments as Name = value. An empty input yields an empty
        /// list, which callers check for before adding it.
        /// </summary>
        private static AttributeListSyntax CreateAttributesList(IEnumerable<CustomAttributeData> attributes)
        {
            AttributeListSyntax attributeListSyntax = SyntaxFactory.AttributeList();
            foreach (CustomAttributeData attributeData in attributes)
            {
                string attributeName = attributeData.AttributeType.FullName;
                AttributeSyntax attributeSyntax = SyntaxFactory.Attribute(SyntaxFactory.ParseName(attributeName, 0, consumeFullText: true));

                AttributeArgumentListSyntax argumentList = SyntaxFactory.AttributeArgumentList();
                foreach (CustomAttributeTypedArgument attributeConstructorArgument in attributeData.ConstructorArguments)
                {
                    // Each value goes through CreateExpressionForValue, so only enum, int, short,
                    // long, double, float, string, bool and null arguments can be written.
                    argumentList = argumentList.AddArguments(SyntaxFactory.AttributeArgument(CreateExpressionForValue(attributeConstructorArgument.ArgumentType, attributeConstructorArgument.Value)));
                }
                foreach (var namedArgument in attributeData.NamedArguments)
                {
                    argumentList = argumentList.AddArguments(SyntaxFactory.AttributeArgument(CreateExpressionForValue(namedArgument.TypedValue.ArgumentType, namedArgument.TypedValue.Value)).WithNameEquals(SyntaxFactory.NameEquals(SyntaxFactory.IdentifierName(namedArgument.MemberName))));
                }

                attributeSyntax = attributeSyntax.WithArgumentList(argumentList);
                attributeListSyntax = attributeListSyntax.AddAttributes(attributeSyntax);
            }
            return attributeListSyntax;
        }

        /// <summary>
        /// Turns one reflected attribute argument into a C# expression. Enums become a Type.Member
        /// access, so an enum value named Large is emitted as its enum type followed by .Large.
        /// Other values become literals.
        /// </summary>
        private static ExpressionSyntax CreateExpressionForValue(Type type, object value)
        {
            if (type.IsEnum)
            {
                return SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, type.GetNameSyntax(), SyntaxFactory.IdentifierName(Enum.GetName(type, value)));
            }

            // The cases match the boxed runtime type exactly, so values such as byte, char or
            // decimal fall to the default branch and throw.
            switch (value)
            {
                case int i: return SyntaxFactory.LiteralExpression(SyntaxKind.NumericLiteralExpression, SyntaxFactory.Literal(i));
                case short s: return SyntaxFactory.LiteralExpression(SyntaxKind.NumericLiteralExpression, SyntaxFactory.Literal(s));
                case long l: return SyntaxFactory.LiteralExpression(SyntaxKind.NumericLiteralExpression, SyntaxFactory.Literal(l));
                case double d: return SyntaxFactory.LiteralExpression(SyntaxKind.NumericLiteralExpression, SyntaxFactory.Literal(d));
                case float f: return SyntaxFactory.LiteralExpression(SyntaxKind.NumericLiteralExpression, SyntaxFactory.Literal(f));
                case string s: return SyntaxFactory.LiteralExpression(SyntaxKind.StringLiteralExpression, SyntaxFactory.Literal(s));
                case bool b: return SyntaxFactory.LiteralExpression(b ? SyntaxKind.TrueLiteralExpression : SyntaxKind.FalseLiteralExpression);
                // A null argument, such as a string property set to null, becomes the null
                // literal. Because null is matched here, value.GetType() in the default branch is
                // never called on null.
                case null: return SyntaxFactory.LiteralExpression(SyntaxKind.NullLiteralExpression);
                default: throw new ArgumentException(Localizer.Localize("Unknown Literal type {0}", value.GetType()));
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Lists assemblies to include when compiling the final syntax tree.
        /// </summary>
        public IEnumerable<Assembly> References { get; } = new[]
                                                                       {
                                                                           typeof (ValidationAttribute).Assembly, // Evvovio.Metadata
                                                                           typeof (System.ComponentModel.DataAnnotations.ValidationAttribute).Assembly, // System.ComponentModel.Annotations
                                                                       };

        #endregion

        #region Nested types

        /// <summary>
        /// Rewriter that adds data annotation attributes to public property declarations.
        /// </summary>
        private class PropertyRewriter : CSharpSyntaxRewriter
        {
            #region Fields

            private readonly ModelDescription modelDescription;
            private readonly IDictionary<Type, int> defaultMaximumLengths;

            #endregion

            #region Constructors and Destructors

            /// <summary>
            /// Creates a new instance of this class.
            /// </summary>
            public PropertyRewriter(ModelDescription modelDescription, IDictionary<Type, int> maximumLengthByAttribute)
            {
                defaultMaximumLengths = maximumLengthByAttribute;
                this.modelDescription = modelDescription;
            }

            #endregion

            #region Public methods

            /// <summary>
            /// Non-public properties and properties with no reflected counterpart are returned
            /// unchanged. Otherwise up to two attribute lists are appended, and either one is left
            /// out when it would be empty.
            /// </summary>
            public override SyntaxNode VisitPropertyDeclaration(PropertyDeclarationSyntax propertyDeclaration)
            {
                if (!propertyDeclaration.Modifiers.Any(SyntaxKind.PublicKeyword))
                {
                    return propertyDeclaration;
                }

                // Throws if the property is not declared directly inside a class. The exception
                // propagates out of ApplyAspect.
                PropertyInfo propertyInfo = GetPropertyInfo(propertyDeclaration);

                if (propertyInfo == null)
                {
                    return propertyDeclaration;
                }

                // Copied data annotations come first in their own list, and the mapped Evvovio
                // attributes follow in a second list.
                PropertyDeclarationSyntax result = AddDataAnnotationAttributes(propertyDeclaration, propertyInfo.GetCustomAttributesData());
                result = AddMappedEvvovioAttributes(result, propertyInfo);

                return result;
            }

            #endregion

            #region Private methods

            /// <summary>
            /// Emits StringLength with the maximum as its positional argument, adding MinimumLength
            /// only when it is positive. For example, minimum 3 and maximum 50 give
            /// StringLength(50, MinimumLength = 3).
            /// </summary>
            private static AttributeListSyntax AddStringLengthAttribute(PropertyInfo propertyInfo, AttributeListSyntax mappedAttributes, int minimumLength, int maximumLength)
            {
                if (maximumLength > 0 || minimumLength > 0)
                {
                    AttributeSyntax attribute = SyntaxFactory.Attribute(SyntaxFactory.ParseName(typeof (System.ComponentModel.DataAnnotations.StringLengthAttribute).FullName, 0, consumeFullText: true))
                                                             .AddArgumentListArguments(SyntaxFactory.AttributeArgument(SyntaxFactory.LiteralExpression(SyntaxKind.NumericLiteralExpression, SyntaxFactory.Literal(maximumLength))));

                    if (minimumLength > 0)
                    {
                        attribute = attribute.AddArgumentListArguments(SyntaxFactory.AttributeArgument(SyntaxFactory.LiteralExpression(SyntaxKind.NumericLiteralExpression, SyntaxFactory.Literal(minimumLength))).WithNameEquals(SyntaxFactory.NameEquals(SyntaxFactory.IdentifierName("MinimumLength"))));
                    }

                    mappedAttributes = mappedAttributes.AddAttributes(attribute);
                }

                return mappedAttributes;
            }

            private static PropertyDeclarationSyntax AddDataAnnotationAttributes(PropertyDeclarationSyntax propertyDeclaration, IEnumerable<CustomAttributeData> attributes)
            {
                // This copies System.ComponentModel.DataAnnotations attributes declared on the
                // interface property unchanged, matched by an ordinal namespace prefix on the full
                // type name. Evvovio attributes are handled separately in
                // AddMappedEvvovioAttributes.
                AttributeListSyntax existingAttributes = CreateAttributesList(attributes.Where(x => x.AttributeType.FullName.StartsWith("System.ComponentModel.DataAnnotations", StringComparison.Ordinal)));

                // An empty list is not added, so a property with no copied annotations gains no
                // empty attribute list.
                if (!existingAttributes.Attributes.Any())
                {
                    return propertyDeclaration;
                }

                propertyDeclaration = propertyDeclaration.AddAttributeLists(existingAttributes);
                return propertyDeclaration;
            }

            /// <summary>
            /// Folds every Evvovio ValidationSchemaAttribute with ApplyToSchema set into one list.
            /// Required is emitted directly. StringLength values are gathered across all attributes
            /// and emitted once at the end, so the two bounds may come from different attributes.
            /// </summary>
            private PropertyDeclarationSyntax AddMappedEvvovioAttributes(PropertyDeclarationSyntax propertyDeclaration, PropertyInfo propertyInfo)
            {
                AttributeListSyntax mappedAttributes = SyntaxFactory.AttributeList();

                int minimumLength = 0;
                int maximumLength = 0;
                // Filled from the registered defaults for attribute types that are neither
                // StringLength nor Required.
                int defaultMaximumLength = 0;

                foreach (ValidationSchemaAttribute attribute in propertyInfo.GetCustomAttributes<ValidationSchemaAttribute>().Where(x => x.ApplyToSchema))
                {
                    switch (attribute)
                    {
                        case StringLengthAttribute stringLengthAttribute:
                        {
                            // Each bound may be set by at most one attribute. One attribute giving
                            // maximum 50 and another giving minimum 3 combine, but two positive
                            // minimums or two positive maximums throw.
                            if (stringLengthAttribute.MinimumLength > 0)
                            {
                                if (minimumLength > 0)
                                {
                                    throw new InvalidOperationException(Localizer.Localize("Property {0} of type {1} has multiple minimum lengths set.", propertyInfo.Name, propertyInfo.DeclaringType.Name));
                                }

                                minimumLength = stringLengthAttribute.MinimumLength;
                            }

                            if (stringLengthAttribute.MaximumLength > 0)
                            {
                                if (maximumLength > 0)
                                {
                                    throw new InvalidOperationException(Localizer.Localize("Property {0} of type {1} has multiple maximum lengths set.", propertyInfo.Name, propertyInfo.DeclaringType.Name));
                                }

                                maximumLength = stringLengthAttribute.MaximumLength;
                            }

                            break;
                        }

                        // The Evvovio Required attribute maps to the data annotations Required
                        // with no arguments. Each such attribute adds one more copy.
                        case RequiredAttribute _:
                        {
                            AttributeSyntax attributeSyntax = SyntaxFactory.Attribute(typeof (System.ComponentModel.DataAnnotations.RequiredAttribute).GetNameSyntax());
                            mappedAttributes = mappedAttributes.AddAttributes(attributeSyntax);
                            break;
                        }

                        default:
                        {
                            // TryGetValue writes 0 to the out variable when the type is not
                            // registered.
                            defaultMaximumLengths.TryGetValue(attribute.GetType(), out defaultMaximumLength);
                            break;
                        }
                    }
                }

                // An explicit maximum takes precedence over a default. For example, a default of
                // 255 applies only when no StringLength attribute set a maximum, while
                // StringLength(50) keeps 50.
                if (maximumLength == 0 && defaultMaximumLength > 0)
                {
                    maximumLength = defaultMaximumLength;
                }

                // A minimum length on its own emits nothing, because StringLength is written only
                // when a maximum is known. For example, minimum 3 with no maximum and no default
                // adds no attribute.
                if (maximumLength != 0)
                {
                    mappedAttributes = AddStringLengthAttribute(propertyInfo, mappedAttributes, minimumLength, maximumLength);
                }

                SeparatedSyntaxList<AttributeSyntax> attributeSyntaxes = mappedAttributes.Attributes;
                if (attributeSyntaxes.Any())
                {
                    propertyDeclaration = propertyDeclaration.AddAttributeLists(mappedAttributes);
                }

                return propertyDeclaration;
            }

            /// <summary>
            /// Matches the enclosing class to a type descriptor by its simple identifier only,
            /// taking the first descriptor with that name. It then searches that descriptor's data
            /// interfaces in order and returns the first property with the same name. It returns
            /// null when no descriptor or no property matches.
            /// </summary>
            private PropertyInfo GetPropertyInfo(PropertyDeclarationSyntax propertyDeclaration)
            {
                // Records, structs and other non-class parents all fail this check.
                if (!(propertyDeclaration.Parent is ClassDeclarationSyntax classDeclaration))
                {
                    throw new ArgumentException(Localizer.Localize("Property's parent is no class."), nameof(propertyDeclaration));
                }

                TypeDescriptor descriptor = modelDescription.TypeDescriptors.FirstOrDefault(x => x.Name == classDeclaration.Identifier.Text);

                if (descriptor == null)
                {
                    return null;
                }

                return descriptor.DataInterfaces
                                 .Select(x => x.GetProperty(propertyDeclaration.Identifier.Text))
                                 .FirstOrDefault(x => x != null);
            }

            #endregion
        }

        #endregion
    }
}
