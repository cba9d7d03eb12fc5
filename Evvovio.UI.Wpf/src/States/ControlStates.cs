/*
 * Holds one ControlState per property path, created on first request, plus a GlobalState whose
 * enabled and read-only conditions are added to every state created here. When a Type is set, the
 * path is resolved to a property, and generic collection properties get a CollectionControlState.
 * The generic subclass fixes Type to T and turns member-access lambdas into dotted paths, so
 * GetState(x => x.Address.City) and the indexer with Address.City share one state.
 */
using System.Collections;
using System.Linq.Expressions;
using System.Reflection;
using Evvovio.Core;
using Evvovio.Core.Conditions;
using Evvovio.Core.Extensions;

namespace Evvovio.UI.Wpf.States
{
    /// <summary>
    /// Provides control states (readonly, disabled and visible) for a certain type's properties. Used by <see cref="ControlStateBindingService" />.
    /// </summary>
    public class ControlStates
    {
        private readonly Dictionary<string, ControlState> states = new();
        /// <summary>
        /// GlobalState is not stored among the per-path states and is not listed in States.
        /// </summary>
        public ControlState GlobalState { get; } = new();

        public event EventHandler<ValueEventArgs<ControlState>>? StateCreated;

        /// <summary>
        /// Gets the Type these ControlStates handle. Might be <see langword="null" />.
        /// </summary>
        public Type? Type { get; init; }

        public IEnumerable<ControlState> States => states.Values;

        public ControlState this[string path] => GetState(path);

        protected ControlState GetState(string path, PropertyInfo? propertyInfo = null)
        {
            return states.GetOrAddValue(path, () => CreateControlState(path, propertyInfo));
        }

        private ControlState CreateControlState(string path, PropertyInfo? property)
        {
            // When no property is found, for example because Type is null, the state is a plain
            // ControlState with IsTypeProperty false.
            property ??= Type?.GetPropertyByPath(path);

            var isProperty = property is not null;

            ControlState newState = property is not null && property.PropertyType.IsGenericCollection()
                ? new CollectionControlState { Path = path, IsTypeProperty = isProperty }
                : new ControlState { Path = path, IsTypeProperty = isProperty };

            // Linking the global conditions means changes to GlobalState reach every state created
            // here.
            newState.IsEnabled.Conditions.Add(GlobalState.IsEnabled);
            newState.IsReadonly.Conditions.Add(GlobalState.IsReadonly);

            // Subscribers get each new state right after its creation, before it is returned.
            StateCreated?.Invoke(this, new ValueEventArgs<ControlState>(newState));

            return newState;
        }
    }

    /// <summary>
    /// Provides a strongly-typed accessor to <see cref="ControlState" />s.
    /// </summary>
    public class ControlStates<T> : ControlStates
    {
        public ControlStates() => Type = typeof(T);

        public ControlState GetState(Expression<Func<T, object?>> expression)
        {
            expression.ThrowIfNull(nameof(expression));
            return GetStateInternal(expression);
        }

        /// <summary>
        /// The cast throws InvalidCastException if the state at that path is a plain ControlState,
        /// which happens when the property type is not recognised as a generic collection.
        /// </summary>
        public CollectionControlState GetState(Expression<Func<T, ICollection?>> expression)
        {
            expression.ThrowIfNull(nameof(expression));
            return (CollectionControlState)GetStateInternal(expression);
        }

        private ControlState GetStateInternal(LambdaExpression expression)
        {
            Expression? parentExpression = expression.Body;
            string path = string.Empty;
            MemberInfo? info = null;

            // Walks member accesses from the leaf outwards. For x => x.Address.City the path grows
            // from City to Address.City, and info keeps the first member met, City.
            while (parentExpression is MemberExpression memberExpression)
            {
                if (!string.IsNullOrEmpty(path))
                {
                    path = "." + path;
                }

                path = memberExpression.Member.Name + path;

                info ??= memberExpression.Member;
                parentExpression = memberExpression.Expression;
            }

            // Anything other than a member chain rooted in the lambda parameter is rejected, for
            // example x => x.Name.Trim() or a member of a captured variable.
            if (string.IsNullOrEmpty(path) || parentExpression is null || parentExpression.NodeType != ExpressionType.Parameter)
            {
                throw new ArgumentException("Unexpected expression");
            }

            return GetState(path, info as PropertyInfo);
        }
    }
}
