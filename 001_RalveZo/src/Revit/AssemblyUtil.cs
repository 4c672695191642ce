/*
 * Static reflection helpers that copy an embedded resource to a file and read an assembly's
 * directory, version and names. Each parameterless overload passes Assembly.GetCallingAssembly to
 * the overload that takes an Assembly, so it reports on whichever assembly calls it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace RalveZo.Revit
{
	public static class AssemblyUtil
	{
		#region public static methods

		public static string DownloadResourceFromDLL(Assembly a, string resourcePath, string resourceName, string pathToStreamTo)
		{
			// Manifest resource names join a dotted path and the file name, so "Res.Files" and
			// "a.txt" give "Res.Files.a.txt".
			if (!resourcePath.EndsWith(".")) resourcePath += ".";
			var resource = resourcePath + resourceName;
			using var stream = a.GetManifestResourceStream(resource);

			if (!Directory.Exists(pathToStreamTo)) Directory.CreateDirectory(pathToStreamTo);
			// A backslash is appended unless the folder already ends in either kind of slash, so
			// the file name joins onto it.
			if (!pathToStreamTo.EndsWith(@"\") && !pathToStreamTo.EndsWith("/")) pathToStreamTo += "\\";
			using (FileStream file = new FileStream(pathToStreamTo + resourceName, FileMode.Create))
			{
				// Copies one byte per pass for the full stream length; FileMode.Create makes a new
				// file or overwrites an existing one.
				for (int i = 0; i < stream.Length; i++)
				{
					file.WriteByte((byte)stream.ReadByte());
				}
				file.Close();
				return file.Name;
			}
		}

		#region GetAssemblyDirectory

		public static string GetAssemblyDirectory()
		{
			var a = Assembly.GetCallingAssembly();
			return GetAssemblyDirectory(a);
		}

		public static string GetAssemblyDirectory(Assembly a)
		{
			// CodeBase is a URI; UriBuilder takes its path, and UnescapeDataString turns escapes
			// such as %20 back into spaces before the directory is taken.
			var codeBase = a.CodeBase;
			var uri = new UriBuilder(codeBase);
			var path = Uri.UnescapeDataString(uri.Path);
			return Path.GetDirectoryName(path);
		}

		#endregion GetAssemblyDirectory

		#region Get Assembly Version

		public static string GetAssemblyVersionStr() => GetAssemblyVersion(Assembly.GetCallingAssembly()).ToString();

		public static string GetAssemblyVersionStr(Assembly a) => GetAssemblyVersion(a).ToString();

		public static Version GetAssemblyVersion() => GetAssemblyVersion(Assembly.GetCallingAssembly());

		public static Version GetAssemblyVersion(Assembly a) => a.GetName().Version;

		#endregion Get Assembly Version

		#region Get Assembly Name

		public static string GetAssemblyFullName()
		{
			var a = Assembly.GetCallingAssembly();
			return GetAssemblyFullName(a);
		}

		public static string GetAssemblyFullName(Assembly a)
		{
			var assemblyName = a.GetName();
			var fullName = assemblyName.FullName;
			// An empty FullName falls back to the simple name.
			if (!fullName.Any()) return assemblyName.Name;
			return fullName;
		}

		public static string GetAssemblyNameOnly() => GetAssemblyNameOnly(Assembly.GetCallingAssembly());
		public static string GetAssemblyNameOnly(Type extApp)
		{
			var a = Assembly.GetAssembly(extApp);
			return GetAssemblyNameOnly(a);
		}
		public static string GetAssemblyNameOnly(Assembly a) => a.GetName().Name;

		#endregion Get Assembly Name

		#endregion public static methods
	}
}
