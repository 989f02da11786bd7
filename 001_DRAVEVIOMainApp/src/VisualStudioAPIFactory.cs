/*
 * Fetches the Visual Studio automation object from the package's global service provider and
 * returns null instead of throwing when the COM lookup fails. GetPathOfSolutionFile builds on
 * getDte to give the open solution's full path, or null.
 */
namespace DRAVEVIO.MainApp
{
    using EnvDTE;
    using EnvDTE80;
    using Microsoft.VisualStudio.Shell;
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;

    public static class VisualStudioAPIFactory
		{
				public static DTE2 getDte2()
				{
						DTE2 dte;
						try
						{
								dte = (DTE2)Package.GetGlobalService(typeof(DTE));
						}
						catch (InvalidComObjectException)
						{
								return null;
						}
						catch (COMException)
						{
								return null;
						}

						return dte;
				}

				public static DTE getDte()
				{
						DTE dte;
						try
						{
								dte = (DTE)Package.GetGlobalService(typeof(DTE));
						}
						catch (InvalidComObjectException)
						{
								return null;
						}
						catch (COMException)
						{
								return null;
						}

						return dte;
				}

				public static string GetPathOfSolutionFile()
				{
						DTE dte = getDte();
						if (dte == null)
						{
								System.Console.WriteLine("Could not get valid DTE from Package");
								return null;
						}

						// Callers only ever get null or a non-empty path.
						if (string.IsNullOrEmpty(dte.Solution.FullName))
						{
								System.Console.WriteLine("Solution file path not available");
								return null;
						}
						return dte.Solution.FullName;
				}
		}
}
