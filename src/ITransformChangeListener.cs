namespace Brivatia
{
	/// <summary>
	/// Any class implementing this interface is alerted of when a
	/// <see cref="TransformChangeDetector" /> has had one of it's
	/// components adjusted.  Events are fired entirely independent
	/// of GameObject activation or subscribe state in updates.
	/// </summary>
	public interface ITransformChangeListener
	{
		/// <summary>
		/// Called on every listener of a notifier even when the listener's GameObject is inactive.
		/// </summary>
		void TransformChanged();
	}
}
