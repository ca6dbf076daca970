/*
 * Supplies lazily created application, computer and forms singletons, plus the program entry
 * point. Main runs MyApplication, whose OnCreateMainForm hands over the forms default instance of
 * the main window. The application ends once that window closes and saves settings on exit.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

using Microsoft.VisualBasic;
using Microsoft.VisualBasic.ApplicationServices;
using Microsoft.VisualBasic.Devices;

namespace GotATranslator.My
{
	[HideModuleName(), DebuggerNonUserCode()]
	internal static class MyProject
	{
		private static Computer m_Computer;
		private static MyApplication m_Application;
		private static MyForms m_Forms;

		internal static Computer Computer
		{
			get
			{
				// Created on first access; the same instance is returned after that.
				if (m_Computer == null)
					m_Computer = new Computer();
				return m_Computer;
			}
		}

		internal static MyApplication Application
		{
			get
			{
				if (m_Application == null)
					m_Application = new MyApplication();
				return m_Application;
			}
		}

		internal static MyForms Forms
		{
			get
			{
				if (m_Forms == null)
					m_Forms = new MyForms();
				return m_Forms;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		internal sealed class MyForms
		{
			private global::GotATranslator.GotATranslatorClass m_GotATranslatorClass;

			/// <summary>
			/// The main form's default instance, made anew when there is none or it was disposed.
			/// </summary>
			public global::GotATranslator.GotATranslatorClass GotATranslatorClass
			{
				get
				{
					if (m_GotATranslatorClass == null || m_GotATranslatorClass.IsDisposed)
						m_GotATranslatorClass = new global::GotATranslator.GotATranslatorClass();
					return m_GotATranslatorClass;
				}
			}
		}
	}

	internal class MyApplication : WindowsFormsApplicationBase
	{
		public MyApplication() : base(AuthenticationMode.Windows)
		{
			// Several copies of the program may run at once.
			IsSingleInstance = false;
			EnableVisualStyles = true;
			SaveMySettingsOnExit = true;
			ShutdownStyle = ShutdownMode.AfterMainFormCloses;
		}

		protected override void OnCreateMainForm()
		{
			// Reading this property builds the form, whose constructor only lays out controls;
			// setup that needs settings waits for the Load event.
			MainForm = MyProject.Forms.GotATranslatorClass;
		}

		[STAThread]
		internal static void Main(string[] args)
		{
			// Run blocks on the calling STA thread until the main form closes.
			MyProject.Application.Run(args);
		}
	}
}
