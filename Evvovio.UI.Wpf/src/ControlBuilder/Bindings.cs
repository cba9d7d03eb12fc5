/*
 * Carries the bindings a control builder attaches to a generated control: value, alternative
 * value, read-only and enabled state.
 */
using System.Windows.Data;

namespace Evvovio.UI.Wpf.ControlBuilder
{
	public class Bindings
	{
		public Binding? DataBinding { get; set; }
		public Binding? AlternativeDataBinding { get; set; }
		public BindingBase? IsReadonlyBinding { get; set; }
		public BindingBase? IsEnabledBinding { get; set; }
	}
}
