using System;
using System.Windows.Forms;
using Xunit;

// The dialogs are found among the application's open forms: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrariRen.Web.Localization.Tests
{
	/// <summary>
	/// Acts on the first modal form that opens while a call runs, from the form's own message loop.
	/// </summary>
	static class FormCloser
	{
		/// <summary>
		/// Runs the call; once a form is open, passes it to onOpen (which closes it) and returns
		/// whether that happened.
		/// </summary>
		public static bool WhileOpen(Action call, Action<Form> onOpen)
		{
			bool seen = false;
			using (Timer timer = new Timer())
			{
				// A Windows Forms timer ticks on the message loop, and the modal dialog's own loop
				// keeps it ticking while call blocks.
				timer.Interval = 100;
				timer.Tick += delegate
				{
					// The last open form is taken to be the one just opened.
					Form form = Application.OpenForms.Count > 0 ? Application.OpenForms[Application.OpenForms.Count - 1] : null;
					if (form != null && form.Visible)
					{
						// The timer is stopped first so that a later tick cannot pass the same
						// form on again.
						timer.Stop();
						seen = true;
						onOpen(form);
					}
				};
				timer.Start();
				call();
			}
			// False when call returned without a visible form ever appearing.
			return seen;
		}

		/// <summary>
		/// Returns the form's control of type T that satisfies the condition.
		/// </summary>
		public static T Find<T>(Control parent, Func<T, bool> condition) where T : Control
		{
			// Only direct children are searched, not nested controls.
			foreach (Control c in parent.Controls)
			{
				T found = c as T;
				if (found != null && condition(found))
					return found;
			}
			return null;
		}
	}
}
