using System;
using System.Resources;

using ALBELOR.Sys;

namespace ALBELOR.UI.Manager 
{
	/// <summary>
	/// Contract the UI manager uses to resolve, read and write bound values and route commands
	/// through a controller tree.
	/// </summary>
	public interface IController {
		ISession Session { get; set; }
		/// <summary>
		/// Implementations return a sentinel rather than null when a name cannot be resolved; see
		/// Controller.GetValue.
		/// </summary>
		object GetValue(object obj, String name);
		Type GetValueType(object obj, String name);
		object SetValue(object obj, String name, object val);

		bool Closed { get; }

		bool OnCommand(Command cmd);

		void Close();

        /// <summary>
        /// Read-only here; only Controller exposes a setter.
        /// </summary>
        IController Parent { get; }

		void Validate();

        /// <summary>
        /// While non-zero, a pool worker started with that timeout is still running.
        /// </summary>
        int RefreshTimeout { get; set; }
        Languages ContentLanguage { get; }
	}

}
