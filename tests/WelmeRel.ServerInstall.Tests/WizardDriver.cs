using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace WelmeRel.ServerInstall.Tests
{
	/// <summary>
	/// Works the installer's windows from inside its process, as a user would: reads the shown page and message
	/// boxes, fills a page's fields and presses buttons, each on the window's own thread. Run as a program from the
	/// installer's folder (so that the installer finds its files there), it starts the installer and takes one
	/// command a line on its input, answering each with one line.
	/// </summary>
	public class WizardDriver
	{
		[STAThread]
		public static void Main()
		{
			Thread installer = new Thread(() =>
			{
				// An exception in the installer's windows ends it (Mono's WinForms would log it and run on), so that
				// the test sees it.
				Application.ThreadException += (sender, e) => { Console.Error.WriteLine(e.Exception); Environment.Exit(1); };
				Assembly.LoadFrom("Install.exe").EntryPoint.Invoke(null, null);
			});
			installer.SetApartmentState(ApartmentState.STA);
			installer.IsBackground = true;
			installer.Start();
			WizardDriver driver = new WizardDriver();
			string strLine;
			while ((strLine = Console.ReadLine()) != null)
			{
				string[] arrCmd = strLine.Split(new char[] { ' ' }, 3);
				string strAnswer = "";
				try
				{
					switch (arrCmd[0])
					{
						case "current": strAnswer = driver.Current(); break;
						case "press": strAnswer = driver.Press(arrCmd[1]).ToString(); break;
						case "set": driver.Set(arrCmd[1], arrCmd.Length > 2 ? arrCmd[2] : ""); break;
						case "answer": driver.Answer((DialogResult)Enum.Parse(typeof(DialogResult), arrCmd[1])); break;
					}
				}
				catch (Exception ex)
				{
					strAnswer = "error " + ex.GetType().Name + ": " + ex.Message;
				}
				Console.WriteLine((strAnswer ?? "null").Replace('\n', ' ').Replace('\r', ' '));
			}
		}

		/// <summary>Type name of the shown wizard page, or of the open message box ("MessageBox: text").</summary>
		public string Current()
		{
			foreach (Form form in m_Forms())
			{
				if (form.GetType().Name.Contains("MessageBox"))
				{
					return "MessageBox: " + m_Invoke(form, () => m_Field<string>(form, "msgbox_text"));
				}
				if (form.GetType().Name != "WizardSheet")
				{
					return "Form: " + form.GetType().Name + " " + m_Invoke(form, () => m_Texts(form));
				}
			}
			Form wizard = m_Wizard();
			if (wizard == null)
			{
				return null;
			}
			return m_Invoke(wizard, () =>
			{
				Control page = m_Field<Panel>(wizard, "m_panelPage").Controls.Count > 0 ? m_Field<Panel>(wizard, "m_panelPage").Controls[0] : null;
				return page == null ? "" : page.GetType().Name;
			});
		}

		/// <summary>Closes the open message box with the result.</summary>
		public void Answer(DialogResult result)
		{
			foreach (Form form in m_Forms())
			{
				if (form.GetType().Name.Contains("MessageBox"))
				{
					m_Invoke(form, () => { form.DialogResult = result; return ""; });
				}
			}
		}

		/// <summary>
		/// Presses the wizard's button (its field: m_buttonNext, m_buttonFinish...) when it is enabled; the click runs
		/// on afterwards (it may open a message box), false when the button is disabled.
		/// </summary>
		public bool Press(string strButton)
		{
			Form wizard = m_Wizard();
			Button button = m_Invoke(wizard, () => m_Field<Button>(wizard, strButton));
			if (!m_Invoke(wizard, () => button.Enabled && button.Visible))
			{
				return false;
			}
			// Mono keeps an exception of a BeginInvoke'd call for its EndInvoke: it is handed to the window's handler.
			wizard.BeginInvoke((Action)(() => { try { button.PerformClick(); } catch (Exception ex) { Application.OnThreadException(ex); } }));
			return true;
		}

		/// <summary>Sets a field of the shown page: a text box's or combo box's text, a check or radio box's check.</summary>
		public void Set(string strField, string strValue)
		{
			Form wizard = m_Wizard();
			m_Invoke(wizard, () =>
			{
				Control page = m_Field<Panel>(wizard, "m_panelPage").Controls[0];
				Control control = m_Field<Control>(page, strField);
				if (control is CheckBox)
					((CheckBox)control).Checked = bool.Parse(strValue);
				else if (control is RadioButton)
					((RadioButton)control).Checked = bool.Parse(strValue);
				else
					control.Text = strValue;
				return "";
			});
		}

		private static T m_Field<T>(object obj, string strName) where T : class
		{
			for (Type type = obj.GetType(); type != null; type = type.BaseType)
			{
				FieldInfo field = type.GetField(strName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				if (field != null)
				{
					return field.GetValue(obj) as T;
				}
			}
			throw new ArgumentException(obj.GetType().Name + " has no field " + strName);
		}

		private static string m_Texts(Control control)
		{
			string strText = control is Form ? "" : control.Text;
			foreach (Control child in control.Controls)
			{
				string strChild = m_Texts(child);
				strText += strChild.Length > 0 && strText.Length > 0 ? " | " + strChild : strChild;
			}
			return strText;
		}

		private static Form m_Wizard()
		{
			foreach (Form form in m_Forms())
			{
				if (form.GetType().Name == "WizardSheet")
				{
					return form;
				}
			}
			return null;
		}

		private static List<Form> m_Forms()
		{
			List<Form> forms = new List<Form>();
			try
			{
				foreach (Form form in Application.OpenForms)
				{
					forms.Add(form);
				}
			}
			catch (InvalidOperationException)
			{
				// The collection changed while it was read: the caller asks again.
			}
			return forms;
		}

		private static T m_Invoke<T>(Control control, Func<T> action)
		{
			return (T)control.Invoke(action);
		}
	}
}
