/*
 * Before a save, stamps creator and editor fields on IBearbeitungsInfo objects with the given user
 * and the local time. Created objects keep any creator and creation time already set, while
 * modified ones always get theirs overwritten.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evvovio.BusinessModel;
using Evvovio.Common;
using Evvovio.Core.Logging;
using Evvovio.Data.Extensions;
using Evvovio.Data.EventBus;
using Serilog;

namespace SeldaRen.Data.EventBus;

public class ModificationInfoSaveHandler : EvvovioEventBusHandler<BeforeSaveEvent>
{
	private static readonly ILogger Log = Serilog.Log.Logger.ForCurrentClass();

	public ModificationInfoSaveHandler(IServiceProvider serviceProvider)
		: base(serviceProvider)
	{
	}

	public override void Process(BeforeSaveEvent busEvent, string sachbearbeiter)
	{
		using var logscope = Log.LogScope();

		if (busEvent is null
		    || busEvent.Cancel)
		{
			return;
		}

		// Without a user name nothing is stamped, so the stamp fields keep their earlier values.
		if (string.IsNullOrEmpty(sachbearbeiter))
		{
			return;
		}

		SetCreationInfo(busEvent.CreatedObjects.OfType<IBearbeitungsInfo>(), sachbearbeiter);

		// The set holds each collected instance once, so an instance reached more than once is
		// stamped once.
		HashSet<IBearbeitungsInfo> modifiedBearbeitungsInfo = new();

		busEvent.LogicalModifiedObjects.AddPropertyValues<object, IBearbeitungsInfo>(modifiedBearbeitungsInfo);


		SetModificationInfo(modifiedBearbeitungsInfo, sachbearbeiter);
	}

	private static void SetCreationInfo(IEnumerable<IBearbeitungsInfo> bearbeitungsInfos, string userId)
	{
		// Count walks the lazy OfType sequence once for the log scope, and the loop walks it
		// again.
		using var logscope = Log.LogScope(nameof(SetCreationInfo), bearbeitungsInfos.Count(), userId);

		foreach (IBearbeitungsInfo bearbeitungsInfo in bearbeitungsInfos)
		{
			if (string.IsNullOrEmpty(bearbeitungsInfo.ErstelltVon))
			{
				bearbeitungsInfo.ErstelltVon = userId;
			}

			// ??= keeps an existing creation time. Each object reads DateTime.Now on its own, so
			// times within one save can differ slightly.
			bearbeitungsInfo.ErstelltAm ??= DateTime.Now;
		}
	}

	private static void SetModificationInfo(IEnumerable<IBearbeitungsInfo> bearbeitungsInfos, string userId)
	{
		using var logscope = Log.LogScope(nameof(SetModificationInfo), bearbeitungsInfos.Count(), userId);

		foreach (IBearbeitungsInfo bearbeitungsInfo in bearbeitungsInfos)
		{
			bearbeitungsInfo.BearbeitetVon = userId;
			bearbeitungsInfo.BearbeitetAm = DateTime.Now;
		}
	}
}
