/*
 * Factory that consults its own registrations first and asks a wrapped factory only when none of
 * its lookups, the default entity builder included, returns a builder.
 */
using Evvovio.Core;
using Evvovio.Metadata;


namespace Evvovio.UI.Wpf.ControlBuilder
{
	public class CustomControlBuilderFactory : ControlBuilderFactoryBase
	{
		private readonly IControlBuilderFactory controlBuilderFactory;

		public CustomControlBuilderFactory(IControlBuilderFactory controlBuilderFactory)
		{
			ArgumentGuard.ThrowIfNull(controlBuilderFactory, nameof(controlBuilderFactory));

			this.controlBuilderFactory = controlBuilderFactory;
		}

		public override IControlBuilder? GetControlBuilder(MemberMetadata memberMetadata)
		{
			return base.GetControlBuilder(memberMetadata) ?? this.controlBuilderFactory.GetControlBuilder(memberMetadata);
		}
	}
}
