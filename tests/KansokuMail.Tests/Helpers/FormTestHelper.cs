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
		/// Runs action while a timer closes every window opened after it started, and returns
		/// "caption|text" of each: the message of a message box, the control texts of others.
		/// </summary>
		public static List<string> CloseModals(Action action)
		{
			return HandleModals(action, null);
		}

		/// <summary>
		/// Like CloseModals, but hands each new window that is not a message box to onDialog
		/// (which fills it in and clicks its button) instead of closing it.
		/// </summary>
		public static List<string> HandleModals(Action action, Action<Form> onDialog)
		{
			HashSet<Form> handled = new HashSet<Form>();
			foreach (Form f in Application.OpenForms) handled.Add(f);
			List<string> seen = new List<string>();
			Timer timer = new Timer { Interval = 200 };
			timer.Tick += delegate
			{
				List<Form> open = new List<Form>();
				foreach (Form f in Application.OpenForms) open.Add(f);
				foreach (Form f in open)
				{
					if (handled.Contains(f) || !f.Visible) continue;
					handled.Add(f);
					FieldInfo message = f.GetType().GetField("msgbox_text", Any);
					seen.Add(f.Text + "|" + (message != null ? (string)message.GetValue(f) : TextOf(f)));
					// the dialog is filled in from its own message loop, so that this timer still
					// closes the message boxes that its buttons open
					if (message == null && onDialog != null) f.BeginInvoke(new Action(() => onDialog(f)));
					else f.Close();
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
