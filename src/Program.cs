/*
 * Copies the license file named by the first argument to a destination that is either a directory
 * or a file path in an existing directory, overwriting any file already there. It then deletes the
 * other *.license files beside the copy, and every *.license file in the matching VirtualStore
 * folder. It returns 0 only if the copy exists afterward; on any error it prints a message and
 * returns -1.
 */
using System;
using System.IO;

namespace FamilyHotelLicenseRegistor
{
	internal class Program
	{
		#region Methods
		private static int Main(string[] args)
		{
			try
			{
				if (args.Length < 2)
				{
					Console.WriteLine("Invalid argurments count.");
					return -1;
				}

				if (!File.Exists(args[0]))
				{
					Console.WriteLine("File doesn't exist {0}", args[0]);
					return -1;
				}

				string destinationFileName = null;
				if (Directory.Exists(args[1]))
				{
					destinationFileName = Path.Combine(args[1], Path.GetFileName(args[0]));
				}
				else
				{
					if (!Directory.Exists(Path.GetDirectoryName(args[1])))
					{
						Console.WriteLine("Directory doesn't exist {0}", Path.GetDirectoryName(args[1]));
						return -1;
					}
					destinationFileName = args[1];
				}

				File.Copy(args[0], destinationFileName, true);

				string[] files = Directory.GetFiles(Path.GetDirectoryName(destinationFileName), "*.license");
				foreach (string filename in files)
				{
					// This is an exact string comparison, so the copy is kept only when GetFiles
					// reports its path in the same form.
					if (filename != destinationFileName)
					{
						File.Delete(filename);
					}
				}

				// delete from VirtualStore 
				string root = Path.GetPathRoot(args[1]);
				// Drops the drive root, so C:\Program Files\App becomes Program Files\App, which
				// is then rebuilt under VirtualStore.
				string path = ReplaceFirst(Path.GetDirectoryName(destinationFileName), root, string.Empty);
				string virtualStorePath =
					Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VirtualStore");
				virtualStorePath = Path.Combine(virtualStorePath, path);
				if (Directory.Exists(virtualStorePath))
				{
					files = Directory.GetFiles(virtualStorePath, "*.license");
					foreach (string filename in files)
					{
						File.Delete(filename);
					}
				}

				return File.Exists(destinationFileName) ? 0 : -1;
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error {0}", ex.Message);
				return -1;
			}
		}

		static string ReplaceFirst(string text, string search, string replace)
		{
			int pos = text.IndexOf(search);
			if (pos < 0)
			{
				return text;
			}
			return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
		}
		#endregion

	}
}
