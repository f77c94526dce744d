using System;

namespace EnvironmentHelper
{
	public static class EnvTALSATORDir
	{
		public static string GetTALSATORDocsFolder()
		{
			string path = Environment.GetEnvironmentVariable("TALSATORDocs");
			// An unset or empty TALSATORDocs variable falls back to the shared documents folder.
			if (string.IsNullOrEmpty(path))
			{
				path = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\VALNEVIA\\ValneviaSystemManager\\";
			}
			return path;
		}
	}
}
