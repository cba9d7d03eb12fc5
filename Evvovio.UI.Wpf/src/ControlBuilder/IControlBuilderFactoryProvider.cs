/*
 * Hands out the IControlBuilderFactory that picks and runs the control builders.
 */
namespace Evvovio.UI.Wpf.ControlBuilder
{
	public interface IControlBuilderFactoryProvider
	{
		IControlBuilderFactory ControlBuilderFactory { get; }
	}
}
