using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace KansokuMail.Tests.Helpers
{
	/// <summary>
	/// Reaches the private controls and handlers of a form, and closes the modal windows that
	/// a test path opens.
	/// </summary>
	public static class FormTestHelper
	{
		private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

		public static T Field<T>(object target, string name)
		{
			return (T)target.GetType().GetField(name, Any).GetValue(target);
		}

		public static void SetField(object target, string name, object value)
		{
			target.GetType().GetField(name, Any).SetValue(target, value);
		}

		public static object Call(object target, string name, params object[] args)
		{
			return target.GetType().GetMethod(name, Any).Invoke(target, args);
		}

		/// <summary>Invokes a private event handler such as bt_OK_Click.</summary>
		public static void Click(object target, string handler)
		{
			Call(target, handler, null, EventArgs.Empty);
		}

		/// <summary>
		/// Runs action while a timer closes every window opened after it started (message
		/// boxes, dialogs), and returns the titles and texts of those windows.
		/// </summary>
		public static List<string> CloseModals(Action action)
		{
			HashSet<Form> before = new HashSet<Form>();
			foreach (Form f in Application.OpenForms) before.Add(f);
			List<string> seen = new List<string>();
			Timer timer = new Timer { Interval = 300 };
			timer.Tick += delegate
			{
				List<Form> open = new List<Form>();
				foreach (Form f in Application.OpenForms) open.Add(f);
				foreach (Form f in open)
				{
					if (before.Contains(f) || !f.Visible) continue;
					seen.Add(f.Text + "|" + TextOf(f));
					f.Close();
				}
			};
			timer.Start();
			try { action(); }
			finally { timer.Stop(); timer.Dispose(); }
			return seen;
		}

		private static string TextOf(Control c)
		{
			string text = "";
			foreach (Control child in c.Controls)
				text += child.Text + " " + TextOf(child);
			return text;
		}
	}
}
