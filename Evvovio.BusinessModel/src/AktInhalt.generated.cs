/*
 * Gives content types one shared Akt property linking them to an IAkt.
 */
using Evvovio.BusinessModel;

namespace Evvovio.BusinessModel;

public interface IAktInhalt
{
	IAkt Akt { get; set; }
}
