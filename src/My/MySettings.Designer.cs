using System;
using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics;
using System.Runtime.CompilerServices;

using Microsoft.VisualBasic;


namespace GotATranslator.My
{
    
    
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed class MySettings : global::System.Configuration.ApplicationSettingsBase {
        
		static MySettings defaultInstance = ((MySettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new MySettings())));
		static bool addedHandler;
        
		static object addedHandlerLockObject = new object();

        
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		private static void AutoSaveSettings(object sender, global::System.EventArgs e)
		{
            if (My.MyProject.Application.SaveMySettingsOnExit)
            {
                My.MySettingsProperty.Settings.Save();
            }
        }

        public static MySettings Default
		{
			get
			{
				
				if ((addedHandler == false))
				{
					object obj = addedHandlerLockObject;
					Microsoft.VisualBasic.CompilerServices.ObjectFlowControl.CheckForSyncLockOnValueType(obj);
					lock (obj)
					{
						if ((addedHandler == false))
						{
							My.MyProject.Application.Shutdown += AutoSaveSettings;
							addedHandler = true;
						}
					}
				}
				return defaultInstance;
			}
		}

		[global::System.Configuration.ApplicationScopedSettingAttribute(), global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::System.Configuration.DefaultSettingValueAttribute("192.168.10.192")]
		public string Robot_IPAddress
		{
			get
			{
				return ((string)(this["Robot_IPAddress"]));
			}
		}

		[global::System.Configuration.ApplicationScopedSettingAttribute(), global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::System.Configuration.DefaultSettingValueAttribute("COM21")]
		public string strComPort
		{
			get
			{
				return ((string)(this["strComPort"]));
			}
		}

		[global::System.Configuration.ApplicationScopedSettingAttribute(), global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::System.Configuration.DefaultSettingValueAttribute("False")]
		public bool boolComPort
		{
			get
			{
				return ((bool)(this["boolComPort"]));
			}
		}
	}
}
namespace GotATranslator.My
{
	
	[Microsoft.VisualBasic.HideModuleName(), global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	internal static class MySettingsProperty
	{
		
		[global::System.ComponentModel.Design.HelpKeywordAttribute("My.Settings")]
		internal static global::GotATranslator.My.MySettings Settings
		{
			get
			{
				return global::GotATranslator.My.MySettings.Default;
			}
		}
	}
}
