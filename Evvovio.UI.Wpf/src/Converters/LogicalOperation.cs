/*
 * Selects whether several values are combined by logical AND or by OR.
 */
namespace Evvovio.UI.Wpf.Converters;

public enum LogicalOperation
{
    And,
    Or
}
