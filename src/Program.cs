/*
 * Command-line entry point: checks for two arguments and an existing project file, empties the
 * output folder, then runs LinksRemover.RemoveLinks. Any exception is caught, and only its message
 * is printed.
 */
using System;
using System.IO;

namespace ProjLinkRemover
{
	class Program
	{
		static void Main(string[] args)
		{
			try
			{
				// A wrong argument count prints usage and exits before anything on disk is
				// touched.
				if (args.Length != 2)
				{
					ShowUsage();
					return;
				}

				string sourceProjectFilePath = args[0];

				if (!File.Exists(sourceProjectFilePath))
				{
					Console.WriteLine("Project file not found: {0}", sourceProjectFilePath);
					return;
				}

				string outputDirectoryPath = args[1];

				// Everything already in the output folder is deleted, as the usage note warns.
				if (Directory.Exists(outputDirectoryPath))
					Directory.Delete(outputDirectoryPath, true);

				Directory.CreateDirectory(outputDirectoryPath);

				var remover = new LinksRemover(sourceProjectFilePath, outputDirectoryPath);
				remover.RemoveLinks();

				Console.WriteLine("Done.");
			}
			catch (Exception ex)
			{
				// Failures in loading, parsing or copying end the run with this message. Files
				// copied before the failure are left in place.
				Console.WriteLine("An error occured: {0}", ex.Message);
			}

		}

		private static void ShowUsage()
		{
			Console.WriteLine();
			Console.WriteLine("This program replaces file links in Visual Studio Projects with in-place files. USAGE:");
			Console.WriteLine();
			Console.WriteLine("RemoveProjectLinks <project file path> <output directory path>");
			Console.WriteLine();
			Console.WriteLine("<project file path>:");
			Console.WriteLine("\tthe path of your project file(*.csproj, *.vbproj, ...), \r\n\tin which you want to remove file links");
			Console.WriteLine();
			Console.WriteLine("<output directory path>:");
			Console.WriteLine("\tthe path of output directory. All the files of replaced \r\n\tproject will be copied to this directory.");
			Console.WriteLine();
			Console.WriteLine();
			Console.WriteLine("NOTE: All the contents already exsits in the output directory will be deleted!");
		}
	}
}
