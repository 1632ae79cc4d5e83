/*
 * Provides one shared application-settings object for the whole process, created once and reached
 * through a static property.
 */
namespace MBOXtoNSFConverter.Properties
{
	[global::System.Runtime.CompilerServices.CompilerGenerated()]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
	internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
		
		/// <summary>
		/// Synchronized wraps the new instance so that concurrent threads can read and write
		/// settings safely.
		/// </summary>
		private static Settings defaultInstance = ((Settings)(global::System.Configuration.SettingsBase.Synchronized(new Settings())));
		
		public static Settings Default {
			[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
			[global::System.Runtime.CompilerServices.CompilerGenerated()]
			get {
				// Every caller gets this same instance.
				return defaultInstance;
			}
		}
	}
}
