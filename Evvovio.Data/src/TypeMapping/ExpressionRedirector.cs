using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Evvovio.Core;
using Evvovio.Core.Localization;
using Evvovio.Data.Extensions;
using Serilog;

namespace Evvovio.Data.TypeMapping;

/// <summary>
/// The expression redirector will convert expression based on the type mappings.
/// The expression redirector will convert Create new instances of interface types to the concrete implementation of the interface.
/// The member access expressions will be converted to the concrete implementation of the interface (the member will be retrieved from the concrete implementation).
/// </summary>
public class ExpressionRedirector
{
  private static readonly ILocalizationService Localizer = Evvovio.Data.Localizer.Instance;
  private readonly Dictionary<Type, Type> typeMappings = new();

  /// <summary>
  /// Keyed by target type, then by source member; each value is the ordered member path on the
  /// target.
  /// </summary>
  private readonly Dictionary<Type, Dictionary<MemberInfo, IEnumerable<MemberInfo>>> pathMappings = new();
  private readonly Dictionary<MethodInfo, MethodInfo> methodMappings = new();

  /// <summary>
  /// Register a type mapping (TSource to TTarget).
  /// </summary>
  /// <typeparam name="TSource">The source type that should be mapped (currently an interface).</typeparam>
  /// <typeparam name="TTarget">The target type that the source type will be mapped to (currently a concrete class).</typeparam>
  public void RegisterTypeMapping<TSource, TTarget>() => typeMappings.Add(typeof(TSource), typeof(TTarget));

  /// <summary>
  /// Registers a type mapping (non generic).
  /// </summary>
  /// <param name="source">The source type that should be mapped (currently an interface).</param>
  /// <param name="target">The target type that the source type will be mapped to (currently a concrete class).</param>
  public void RegisterTypeMapping(Type source, Type target)
  {
    ArgumentGuard.ThrowIfNull(source, nameof(source));
    ArgumentGuard.ThrowIfNull(target, nameof(target));

    typeMappings.Add(source, target);
  }

  /// <summary>
  /// Registers method mapping the converts a called method (similar to typemapping).
  /// </summary>
  /// <param name="source">The source method (with source types).</param>
  /// <param name="target">The target method (with target types).</param>
  public void RegisterMethodMapping(MethodInfo source, MethodInfo target)
  {
    ArgumentGuard.ThrowIfNull(source, nameof(source));
    ArgumentGuard.ThrowIfNull(target, nameof(target));

    methodMappings.Add(source, target);
  }

  /// <summary>
  /// Registers the path mapping (tells the redirector where the parameters of the Select and Set functions are located when using the replace functions).
  /// </summary>
  /// <typeparam name="TSource">The source type.</typeparam>
  /// <typeparam name="TTarget">The target type.</typeparam>
  /// <typeparam name="TPropertyType">The type of the property to set.</typeparam>
  /// <param name="source">The property of the source object that should be used as base path.</param>
  /// <param name="target">The full path of the target object</param>
  public void RegisterPathMapping<TSource, TTarget, TPropertyType>(
    Expression<Func<TSource, TPropertyType>> source,
    Expression<Func<TTarget, TPropertyType>> target)
  {
    ArgumentGuard.ThrowIfNull(source, nameof(source));
    ArgumentGuard.ThrowIfNull(target, nameof(target));

    var sourceExpression = (MemberExpression) source.Body;
    // Both lambdas must have a bare member access as their body (for example x => x.Name); any
    // other body, such as a method call, makes this cast throw InvalidCastException.
    var targetExpression = (MemberExpression) target.Body;

    var members = new List<MemberInfo>();
    RetrieveMembersOfPath(targetExpression, members);

    if (!pathMappings.TryGetValue(typeof(TTarget), out var mappings))
    {
      mappings = new Dictionary<MemberInfo, IEnumerable<MemberInfo>>();
      pathMappings.Add(typeof(TTarget), mappings);
    }

    // The key is the source member itself, so registering the same source member twice for one
    // target type throws ArgumentException. For target x => x.Address.Street the stored path is
    // [Address, Street], outermost first.
    mappings.Add(sourceExpression.Member, members);
  }

  /// <summary>
  /// Return a list of expression modifiers (applied to constant expressions while converting an expression).
  /// </summary>
  public IList<Func<Expression, Expression>> ExpressionModifiers { get; } = new List<Func<Expression, Expression>>();

  /// <summary>
  /// Converts the given expression based on the registered type mappings.
  /// </summary>
  /// <param name="expression">the expression to convert based on type mappings.</param>
  /// <param name="originalQueryable">Function to retrieve the original queryable based on a type.</param>
  public Expression Convert(Expression expression, Func<Type, IQueryable>? originalQueryable = null)
  {
    ArgumentGuard.ThrowIfNull(expression, nameof(expression));

    return new ExpressionConverter(this) { GetRootQuery = originalQueryable }.Convert(expression);
  }

  /// <summary>
  /// Recursively retrieve the members from a member expression.
  /// </summary>
  /// <param name="expression">The expression to parse.</param>
  /// <param name="pathMembers">The member parsed so far.</param>
  private void RetrieveMembersOfPath(
    MemberExpression expression,
    List<MemberInfo> pathMembers)
  {
    // The path is collected outermost first: recursion reaches the innermost access before adding,
    // so a.B.C yields [B, C].
    if (expression.Expression is MemberExpression inner)
    {
      RetrieveMembersOfPath(inner, pathMembers);
    }

    pathMembers.Add(expression.Member);
  }

  /// <summary>
  /// One converter is created per Convert call, so parameter identity is shared only within a
  /// single expression tree.
  /// </summary>
  private class ExpressionConverter
  {
    private readonly ExpressionRedirector expressionRedirector;

    public ExpressionConverter(ExpressionRedirector expressionRedirector)
    {
      this.expressionRedirector = expressionRedirector;
    }

    /// <summary>
    /// Maps each original parameter to one replacement. Expression trees match parameters by
    /// reference, so the lambda's declared parameters and the uses in its body must resolve to the
    /// same new object.
    /// </summary>
    private readonly Dictionary<ParameterExpression, ParameterExpression> usedExpressions = new();

    public Func<Type, IQueryable>? GetRootQuery { get; set; }

    /// <summary>
    /// Dispatch is by node kind; any node not listed (for example conditional or member-init nodes)
    /// is returned unchanged, including subtrees that may still use source types.
    /// </summary>
    [return: NotNullIfNotNull("expression")]
    public Expression? Convert(Expression? expression)
    {
      return expression switch
      {
        UnaryExpression unaryExpression => Convert(unaryExpression),
        ConstantExpression constantExpression => Convert(constantExpression),
        BinaryExpression binaryExpression => Convert(binaryExpression),
        MethodCallExpression methodCallExpression => Convert(methodCallExpression),
        ParameterExpression parameterExpression => Convert(parameterExpression),
        LambdaExpression lambdaExpression => Convert(lambdaExpression),
        MemberExpression memberExpression => Convert(memberExpression),
        NewExpression newExpression => Convert(newExpression),
        NewArrayExpression newArrayExpression => Convert(newArrayExpression),
        InvocationExpression invocationExpression => Convert(invocationExpression),
        { } => expression,
        _ => null
      };
    }

    private Expression Convert(ConstantExpression constantExpression)
    {
      // A null constant of a mapped type is retyped directly and skips the modifiers.
      if (constantExpression.Value == null && GetMappedType(constantExpression.Type, out var type))
      {
        return Expression.Constant(null, type);
      }

      Expression result = constantExpression;

      // Modifiers run in registration order, each receiving the previous result, so they may
      // replace the constant with any expression.
      foreach (var expressionModifier in expressionRedirector.ExpressionModifiers)
      {
        result = expressionModifier.Invoke(result);
      }

      // Retyping is done only when the modified result is still a constant; a constant holding an
      // interface-typed value keeps its value, whose runtime object must be assignable to the
      // mapped type.
      if (result is ConstantExpression modifiedConstant && GetMappedType(result.Type, out type))
      {
        return Expression.Constant(modifiedConstant.Value, type);
      }

      return result;
    }

    private MemberExpression Convert(MemberExpression memberExpression)
    {
      var newObjectExpression = Convert(memberExpression.Expression);
      var info = Convert(memberExpression.Member);

      // After redirection the object may still be typed as the source, while the member now
      // belongs to the target type, so an explicit cast keeps the access valid.
      if (newObjectExpression != null && !newObjectExpression.Type.IsAssignableTo(info.DeclaringType))
      {
        newObjectExpression = Expression.Convert(newObjectExpression, info.DeclaringType!);
      }

      return Expression.MakeMemberAccess(newObjectExpression, info);
    }

    private LambdaExpression Convert(LambdaExpression lambdaExpression)
    {
      // The body is converted before the parameters so that converted parameters used in the body
      // are created first and reused for the parameter list through the shared map.
      var body = Convert(lambdaExpression.Body);
      var lambdaParameters = lambdaExpression.Parameters.Select(x => Convert(x));

      return Expression.Lambda(
        body,
        lambdaExpression.Name,
        lambdaExpression.TailCall,
        lambdaParameters);
    }

    private ParameterExpression Convert(ParameterExpression parameterExpression)
    {
      var convertedType = Convert(parameterExpression.Type);

      if (!usedExpressions.TryGetValue(parameterExpression, out var convertedParameter))
      {
        // Converting a non-null type never gives null here, so this guard does not fire for
        // parameters from a well-formed tree.
        if (convertedType == null)
        {
          throw new ArgumentNullException("type", Localizer.Localize("Type is null"));
        }

        convertedParameter = Expression.Parameter(convertedType, parameterExpression.Name);
        usedExpressions[parameterExpression] = convertedParameter;
      }

      return convertedParameter;
    }

    private Expression Convert(MethodCallExpression methodCallExpression)
    {
      // Methods marked for expression conversion are replaced by their query expression, which is
      // then itself converted.
      if (ConvertToExpressionAttribute.TryGetQueryExpression(methodCallExpression, out var queryExpression))
      {
        return Convert(queryExpression);
      }

      var method = Convert(methodCallExpression.Method);
      var args = methodCallExpression.Arguments.Select(x => Convert(x)).ToList();
      var instance = Convert(methodCallExpression.Object);

      var originalQueryParam = methodCallExpression.Method.GetParameters().FirstOrDefault();
      // A first parameter marked as original queryable means the call is run now, against the root
      // query, rather than being kept in the tree.
      if (originalQueryParam != null && originalQueryParam.GetCustomAttribute<OriginalQueryableAttribute>() != null)
      {
        return CallOnOriginalMethod(method, args);
      }

      return Expression.Call(instance, method, args);
    }

    private Expression CallOnOriginalMethod(
      MethodInfo method, List<Expression> args)
    {
      var invokeArgs = new object[args.Count];
      // Assumes the first argument is a generic queryable such as IQueryable<IClient>; its single
      // type argument selects the root query.
      var type = args[0].Type.GetGenericArguments()[0];

      if (GetRootQuery == null)
      {
        throw new InvalidOperationException("GetRootQuery is not set");
      }

      invokeArgs[0] = GetRootQuery(type);

      // Every argument after the first must already be a constant; any other node throws
      // InvalidCastException here.
      for (var i = 1; i < invokeArgs.Length; i++)
      {
        invokeArgs[i] = ((ConstantExpression)args[i]).Value!;
      }

      var result = method.Invoke(null, invokeArgs);

      if (result == null)
      {
        throw new InvalidOperationException(Localizer.Localize("Invoke Result was null"));
      }

      // The call's result is spliced in as an expression tree, so later operators build on the
      // query the method returned.
      return ((IQueryable)result).Expression;
    }

    private Expression Convert(BinaryExpression binaryExpression)
    {
      var left = Convert(binaryExpression.Left);
      var right = Convert(binaryExpression.Right);
      var method = Convert(binaryExpression.Method);

      return Expression.MakeBinary(binaryExpression.NodeType, left, right, binaryExpression.IsLiftedToNull, method);
    }

    private UnaryExpression Convert(UnaryExpression unaryExpression)
    {
      var operand = Convert(unaryExpression.Operand);
      var type = Convert(unaryExpression.Type);
      return Expression.MakeUnary(unaryExpression.NodeType, operand, type);
    }

    private NewExpression Convert(NewExpression newExpression)
    {
      if (newExpression.Constructor == null)
      {
        return Expression.New(Convert(newExpression.Type));
      }

      var args = newExpression.Arguments.Select(Convert).ToList();
      var constructor = Convert(newExpression.Constructor)!;
      if (newExpression.Members != null)
      {
        return Expression.New(
          constructor,
          args,
          newExpression.Members.Select(x => constructor.DeclaringType!.GetMember(x.Name)[0]));
      }

      return Expression.New(constructor, args);
    }

    private NewArrayExpression Convert(NewArrayExpression newArrayExpression)
    {
      var type = Convert(newArrayExpression.Type);
      var newExpressions = newArrayExpression.Expressions.Select(Convert).ToList();
      if (newArrayExpression.NodeType == ExpressionType.NewArrayBounds)
      {
        return Expression.NewArrayBounds(type.GetElementType()!, newExpressions);
      }

      return Expression.NewArrayInit(type.GetElementType()!, newExpressions);
    }

    private Expression? Convert(InvocationExpression invocationExpression)
    {
      var expression = Convert(invocationExpression.Expression);
      var args = invocationExpression.Arguments.Select(Convert).ToArray();
      return Expression.Invoke(expression, args);
    }

    [return: NotNullIfNotNull("type")]
    private Type? Convert(Type? type)
    {
      if (type == null)
      {
        return null;
      }

      return !GetMappedType(type, out var mappedType) ? type : mappedType;
    }


    [return: NotNullIfNotNull("methodInfo")]
    private MethodInfo? Convert(MethodInfo? methodInfo)
    {
      if (methodInfo == null)
      {
        return null;
      }

      // Mappings are looked up by generic definition and then closed with the call's own type
      // arguments, which are mapped below.
      if (methodInfo.IsGenericMethod)
      {
        var genericMethodDef = methodInfo.GetGenericMethodDefinition();
        if (expressionRedirector.methodMappings.TryGetValue(genericMethodDef, out var mappedMethod))
        {
          methodInfo = mappedMethod!.MakeGenericMethod(methodInfo.GetGenericArguments());
        }
      }
      else
      {
        if (expressionRedirector.methodMappings.TryGetValue(methodInfo, out var mappedMethod))
        {
          methodInfo = mappedMethod;
        }
      }

      // Type arguments are mapped after method mapping, so Where<IClient> becomes Where<Client>
      // whether or not the method itself was mapped.
      if (methodInfo.IsGenericMethod)
      {
        var genericArgs = methodInfo.GetGenericArguments();
        var changed = false;

        for (var i = 0; i < genericArgs.Length; i++)
        {
          if (GetMappedType(genericArgs[i], out var mappedArg))
          {
            genericArgs[i] = mappedArg!;
            changed = true;
          }
        }

        if (changed)
        {
          methodInfo = methodInfo.GetGenericMethodDefinition().MakeGenericMethod(genericArgs);
        }
      }

      return methodInfo;
    }

    /// <summary>
    /// Returns true only when something changed. A directly registered type wins; otherwise generic
    /// arguments are mapped recursively, so List&lt;IClient&gt; becomes List&lt;Client&gt;. For
    /// non-generic unmapped types the out value is null.
    /// </summary>
    private bool GetMappedType(
      Type type,
      out Type? mappedType)
    {
      if (expressionRedirector.typeMappings.TryGetValue(type, out mappedType))
      {
        return true;
      }

      var changed = false;

      if (type.IsGenericType)
      {
        var genericArgs = type.GetGenericArguments();
        for (var i = 0; i < genericArgs.Length; i++)
        {
          if (GetMappedType(genericArgs[i], out var mappedArg))
          {
            genericArgs[i] = mappedArg!;
            changed = true;
          }
        }

        mappedType = changed ? type.GetGenericTypeDefinition().MakeGenericType(genericArgs) : type;
      }

      return changed;
    }

    [return: NotNullIfNotNull("memberinfo")]
    private MemberInfo? Convert(MemberInfo? memberInfo)
    {
      if (memberInfo == null)
      {
        return null;
      }

      if (memberInfo.DeclaringType == null)
      {
        return memberInfo;
      }

      if (GetMappedType(memberInfo.DeclaringType, out var mappedType))
      {
        // The member is looked up by name on the mapped type; the first match is taken, so
        // overloads or hidden members pick whichever reflection returns first.
        return mappedType!.GetMember(memberInfo.Name)[0];
      }

      return memberInfo;
    }

    private ConstructorInfo? Convert(ConstructorInfo? constructorInfo)
    {
      if (constructorInfo == null)
      {
        return null;
      }

      if (constructorInfo.DeclaringType == null)
      {
        return constructorInfo;
      }

      // Only generic declaring types are rebuilt, with mapped type arguments; the constructor is
      // then found by its converted parameter types and is null when no such constructor exists.
      if (constructorInfo.DeclaringType.IsGenericType)
      {
        var genericArgs = constructorInfo.DeclaringType.GetGenericArguments().Select(Convert).ToArray();

        var parameters = constructorInfo.GetParameters().Select(
          x => Convert(x.ParameterType)).ToArray();

        return constructorInfo.DeclaringType
          .GetGenericTypeDefinition()
          .MakeGenericType(genericArgs)
          .GetConstructor(parameters);
      }

      return constructorInfo;
    }
  }
}
