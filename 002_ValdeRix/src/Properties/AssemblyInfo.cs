using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;

[assembly: AssemblyTitle("Lorsavan ValdeRix")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyCompany("Lorsavan")]
[assembly: AssemblyProduct("Lorsavan ValdeRix")]
[assembly: AssemblyCopyright("")]
[assembly: ComVisible(false)]

// The default styles of the controls (MessageEditVw, CrossWordVw, CrossWordCharVw) are in
// Themes/Generic.xaml of this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

[assembly: AssemblyVersion("4.0.0.0")]
[assembly: AssemblyFileVersion("4.0.0.0")]
