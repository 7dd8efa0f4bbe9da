// Stand-in for the host's base of hosted add-ins (PowerPacs): an add-in's entry class derives from
// it and is activated and deactivated by the program.
using System;

namespace DRAVEVIO.Robotics.RobotStudio
{
	public abstract class HostedAddInBase
	{
		/// <summary>Raised when an add-in deactivates itself.</summary>
		public static event EventHandler InternalDeactivated;

		protected static void OnInternalDeactivated(HostedAddInBase addIn) { InternalDeactivated?.Invoke(addIn, EventArgs.Empty); }

		public virtual void OnLoad() { }

		protected virtual bool OnActivate() { return true; }

		protected virtual bool OnDeactivate() { return true; }

		/// <summary>Activates the add-in; false when it refused.</summary>
		public bool InternalActivate() { return OnActivate(); }

		public bool InternalDeactivate() { return OnDeactivate(); }

		public virtual bool CanActivate(out string reason) { reason = null; return true; }

		public virtual bool CanDeactivate(out string reason) { reason = null; return true; }
	}
}
