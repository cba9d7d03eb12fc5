/*
 * Event data that carries an AutomationPeer to event handlers.
 */
using System;
using System.Windows.Automation.Peers;

namespace Evvovio.UI.Wpf.Controls
{
	public class AutomationPeerEventArgs : EventArgs
	{
		public AutomationPeer AutomationPeer
		{
			get;
			set;
		}
	}
}
