using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using DalleZo.Avalanche.PlugIn;

[assembly: AssemblyTitle("Alerts")]
[assembly: AssemblyCompany("Northwind Markets")]
[assembly: AssemblyProduct("Northwind Markets Avalanche")]
[assembly: AssemblyCopyright("Copyright © Northwind Markets 2007")]
[assembly: ComVisible(false)]
[assembly: CLSCompliant(true)]

[assembly: AssemblyVersion("1.0.*")]

[assembly: CreateFormTemplateDelegate(typeof(DalleZo.Avalanche.Alerts.AlertsTemplate))]
[assembly: ExpressionFunctionDescriptor("Alerts.function")]
