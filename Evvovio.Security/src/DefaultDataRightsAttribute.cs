/*
 * Attribute allowed once on a class or interface, carrying a single DataAction passed to its
 * constructor.
 */
using Evvovio.Security.Model;

namespace Evvovio.Security;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = false)]
public sealed class DefaultDataRightsAttribute : Attribute {
    public DefaultDataRightsAttribute(DataAction action) {
        Action = action;
    }
    public DataAction Action { get; }
}
