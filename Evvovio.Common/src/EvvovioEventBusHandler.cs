/*
 * Base class for event bus handlers. The constructor resolves an IFeatureCheck from the service
 * provider. For each event, the handler reads the SachbearbeiterKurz parameter and passes it to
 * the derived Process.
 */
namespace Evvovio.Common;

using System;
using Evvovio.Core.EventBus;
using Evvovio.Common.Features;
using Microsoft.Extensions.DependencyInjection;

public abstract class EvvovioEventBusHandler<TEvent> : EventBusHandler<TEvent>
	where TEvent : IBusEvent
{
	protected EvvovioEventBusHandler(IServiceProvider serviceProvider)
	{
		ServiceProvider = serviceProvider;
		FeatureCheck = serviceProvider.GetRequiredService<IFeatureCheck>();
	}

	public IServiceProvider ServiceProvider { get; }

	public IFeatureCheck FeatureCheck { get; }

	public override sealed void ProcessInternal(TEvent busEvent)
	{
		// The result of TryGetParameter is ignored, so whatever out value it leaves is forwarded.
		busEvent.TryGetParameter(EventParameterKey.SachbearbeiterKurz, out string? sachbearbeiter);

		Process(busEvent, sachbearbeiter!);
	}

	public abstract void Process(TEvent busEvent, string? sachbearbeiter);
}
