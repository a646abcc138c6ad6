/*
 * Tests that run the RemoveProjectLinks program in-process against small project trees written to
 * a temporary directory, then check its console text and the files it leaves in the output
 * directory. Run loads the program's assembly by name, invokes its entry point with the given
 * arguments and returns everything it printed. Write builds the input files under this test's
 * directory and returns their full paths.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace ProjLinkRemover.Tests
{
	// Console is process-wide, so every test that runs the program stays in this one class.
	public class ProgramTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets its own fresh temporary
		/// directory.
		/// </summary>
		private readonly string _dir = Directory.CreateTempSubdirectory().FullName;


		private static string Run(params string[] args)
		{
			var output = new StringWriter();
			TextWriter original = Console.Out;
			Console.SetOut(output);
			try
			{
				// Main takes one string[] parameter, so the whole args array is wrapped as a
				// single element of the invoke arguments.
				Assembly.Load("RemoveProjectLinks").EntryPoint.Invoke(null, new object[] { args });
			}
			finally
			{
				// Restoring in finally keeps a throwing run from leaving Console.Out pointed at
				// this writer for later tests.
				Console.SetOut(original);
			}
			return output.ToString();
		}

		private string Write(string relPath, string text)
		{
			string path = Path.Combine(_dir, relPath);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
			return path;
		}


		[Fact]
		public void WrongArgumentCountPrintsUsage()
		{
			Assert.Contains("RemoveProjectLinks <project file path> <output directory path>", Run("only one"));
		}

		[Fact]
		public void MissingProjectFileIsReported()
		{
			string project = Path.Combine(_dir, "Missing.csproj");
			string output = Path.Combine(_dir, "out");

			Assert.Equal("Project file not found: " + project, Run(project, output).Trim());
			// A missing project must stop the run before the output directory is created.
			Assert.False(Directory.Exists(output));
		}

		[Fact]
		public void LinkedItemsBecomeLocalFiles()
		{
			Write("Shared/A.cs", "linked");
			Write("App/Sub/B.cs", "plain");
			// The mix covers an unlinked Compile item, a linked one, a non-file Reference and a
			// Content item whose file does not exist.
			string project = Write("App/App.csproj",
				"<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"><ItemGroup>" +
				"<Reference Include=\"System\" />" +
				"<Compile Include=\"Sub/B.cs\" />" +
				"<Compile Include=\"../Shared/A.cs\"><Link>Common/A.cs</Link></Compile>" +
				"<Content Include=\"Gone.txt\" />" +
				"</ItemGroup></Project>");
			// The output directory already holds a file, which the run is expected to remove.
			string stale = Write("out/Stale.txt", "stale");
			string output = Path.Combine(_dir, "out");

			Assert.Equal("Done.", Run(project, output).Trim());

			Assert.False(File.Exists(stale));
			Assert.Equal("linked", File.ReadAllText(Path.Combine(output, "Common/A.cs")));
			Assert.Equal("plain", File.ReadAllText(Path.Combine(output, "Sub/B.cs")));
			Assert.False(File.Exists(Path.Combine(output, "Gone.txt")));
			string saved = File.ReadAllText(Path.Combine(output, "App.csproj"));
			Assert.Contains("Include=\"Common/A.cs\"", saved);
			Assert.DoesNotContain("Link", saved);
			Assert.Contains("<Reference Include=\"System\"", saved);
			Assert.Contains("<Content Include=\"Gone.txt\"", saved);
		}

		[Fact]
		public void ItemsWithoutIncludeAreSavedUnchanged()
		{
			Write("Shared/A.cs", "linked");
			// Items using Remove or Update have no Include, so they should be saved exactly as
			// written.
			string project = Write("App/Sdk.csproj",
				"<Project Sdk=\"Microsoft.NET.Sdk\"><ItemGroup>" +
				"<Compile Include=\"../Shared/A.cs\"><Link>Common/A.cs</Link></Compile>" +
				"<Compile Remove=\"Old.cs\" />" +
				"<None Update=\"B.cs\" CopyToOutputDirectory=\"PreserveNewest\" />" +
				"</ItemGroup></Project>");
			string output = Path.Combine(_dir, "out");

			Assert.Equal("Done.", Run(project, output).Trim());

			Assert.True(File.Exists(Path.Combine(output, "Common/A.cs")));
			string saved = File.ReadAllText(Path.Combine(output, "Sdk.csproj"));
			Assert.Contains("<Compile Remove=\"Old.cs\" />", saved);
			Assert.Contains("<None Update=\"B.cs\" CopyToOutputDirectory=\"PreserveNewest\" />", saved);
		}

		[Fact]
		public void FailureIsReportedNotThrown()
		{
			Write("App/A.cs", "one");
			Write("App/B.cs", "two");
			// The Link path A.cs collides with the existing A.cs item, which should make the run
			// fail.
			string project = Write("App/App.csproj",
				"<Project><ItemGroup>" +
				"<Compile Include=\"A.cs\" />" +
				"<Compile Include=\"B.cs\"><Link>A.cs</Link></Compile>" +
				"</ItemGroup></Project>");

			Assert.StartsWith("An error occured: ", Run(project, Path.Combine(_dir, "out")));
		}
	}
}
