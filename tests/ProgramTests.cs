/*
 * Runs the program's entry point in-process with a license path and a destination, which may be a
 * folder or a file path, then checks the exit code and the files left behind. Each test instance
 * gets its own temporary root. XDG_DATA_HOME points at root/data, where the first test plants a
 * VirtualStore copy. Dispose deletes the whole root.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace FamilyHotelLicenseRegistor.Tests
{
	public class ProgramTests : IDisposable
	{
		#region Fields
		private readonly string root = Directory.CreateTempSubdirectory().FullName;
		#endregion

		#region Methods
		public ProgramTests()
		{
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "data"));
		}

		public void Dispose()
		{
			Directory.Delete(root, true);
		}

		private static int Run(params string[] args)
		{
			// The args array is wrapped in an object array so it reaches the entry point as its
			// single parameter; the cast needs an int-returning entry point.
			return (int)Assembly.Load("FamilyHotelLicenseRegistor").EntryPoint.Invoke(null, new object[] { args });
		}

		private string Make(string relativePath, string content = "")
		{
			string path = Path.Combine(root, relativePath);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, content);
			return path;
		}

		[Fact]
		public void RegistersLicenseIntoFolder()
		{
			string license = Make("new.license", "key");
			string oldLicense = Make("dest/old.license");
			string dest = Path.GetDirectoryName(oldLicense);
			string other = Make("dest/readme.txt");
			// dest is absolute, so plain concatenation mirrors it, e.g. "/tmp/r/dest" gives
			// data/VirtualStore/tmp/r/dest/stale.license.
			string store = Path.GetDirectoryName(Make("data/VirtualStore" + dest + "/stale.license"));

			Assert.Equal(0, Run(license, dest));
			Assert.Equal("key", File.ReadAllText(Path.Combine(dest, "new.license")));
			Assert.True(File.Exists(other));
			// Old .license files disappear from both dest and the store, while other files stay.
			Assert.False(File.Exists(oldLicense));
			Assert.Empty(Directory.GetFiles(store, "*.license"));
		}

		[Fact]
		public void RegistersLicenseUnderGivenFilePath()
		{
			string license = Make("new.license", "key");
			string target = Path.Combine(Directory.CreateDirectory(Path.Combine(root, "dest")).FullName, "site.license");

			Assert.Equal(0, Run(license, target));
			Assert.Equal("key", File.ReadAllText(target));
		}

		[Fact]
		public void RegistersLicenseMovedToAnotherNameInItsFolder()
		{
			string license = Make("dest/a.license");
			Make("dest/z.license");
			string target = Path.Combine(Path.GetDirectoryName(license), "b.license");

			Assert.Equal(0, Run(license, target));
			// Only the target remains, so z.license was removed as well as a.license being moved.
			Assert.Equal(new[] { target }, Directory.GetFiles(Path.GetDirectoryName(target)));
		}

		[Fact]
		public void RefusesMissingArgumentsLicenseOrFolder()
		{
			string license = Make("new.license");
			string oldLicense = Make("dest/old.license");
			string dest = Path.GetDirectoryName(oldLicense);

			// Refused cases: a lone argument, a missing license, and a target folder that does not
			// exist.
			Assert.Equal(-1, Run(license));
			Assert.Equal(-1, Run(Path.Combine(root, "missing.license"), dest));
			Assert.Equal(-1, Run(license, Path.Combine(root, "missing", "new.license")));
			Assert.Equal(new[] { oldLicense }, Directory.GetFiles(dest));
		}
		#endregion
	}
}
