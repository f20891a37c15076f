/*
 * Brackets layout changes: construction calls SuspendLayout on the control unless alreadySuspended
 * is set. Dispose calls ResumeLayout, forcing a layout pass when performLayout is set, so a using
 * block wraps batched changes.
 */
using System;
using System.Windows.Forms;

namespace StudentApplication
{
	public class SuspendReleaseHelper : IDisposable
	{
		public SuspendReleaseHelper(Control ctrl,
			SuspendReleaseHelper._init_state state = _init_state.performLayout)
		{
			_ctrl = ctrl;
			_state = state;
			if ((_state & _init_state.alreadySuspended)
			    != _init_state.alreadySuspended)
			{
				_ctrl.SuspendLayout();
			} // if
		} // SuspendReleaseHelper()

		public void Dispose()
		{
			_ctrl?.ResumeLayout(
				(_state & _init_state.performLayout) == _init_state.performLayout);
		} // Dispose()

		/// <summary>
		/// Allows assigning a Control directly in a using statement, with the default performLayout
		/// state.
		/// </summary>
		public static implicit operator SuspendReleaseHelper(Control ctrl)
		{
			return new SuspendReleaseHelper(ctrl);
		} // op_Implicit()

		#region Nested type: _init_state

		public enum _init_state
		{
			none = 0,
			alreadySuspended = 1,
			performLayout = 2
		}

		#endregion

		#region Fields

		protected Control _ctrl;
		protected _init_state _state;

		#endregion
	} // class SuspendReleaseHelper
} // namespace StudentApplication
