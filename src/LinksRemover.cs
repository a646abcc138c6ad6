/*
 * Turns linked file items in an MSBuild project into ordinary in-place items and writes the result
 * to a fresh output folder. RemoveLinks empties the output folder, loads the project XML and hands
 * each child of a top-level ItemGroup that has an Include attribute to ProcessElement.
 * ProcessElement passes only EmbeddedResource, Compile, Content and None items on to
 * ProcessFileItem. That method replaces Include with the Link path, drops the Link element and
 * copies the source file to that path under the output folder. The edited project is saved there
 * last, under its original file name.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ProjLinkRemover
{
	class LinksRemover
	{
		public string SourceProjectDirectory { get { return Path.GetDirectoryName(_sourceProjectFilePath); } }


		private readonly string _sourceProjectFilePath;
		private readonly string _outputDir;


		public LinksRemover(string sourceProjectFilePath, string outputDirectoryPath)
		{
			_sourceProjectFilePath = sourceProjectFilePath;
			_outputDir = outputDirectoryPath;
		}


		public void RemoveLinks()
		{
			if (Directory.Exists(_outputDir))
				Directory.Delete(_outputDir, true);

			Directory.CreateDirectory(_outputDir);

			XElement root = XElement.Load(_sourceProjectFilePath);

			var ns = root.GetDefaultNamespace();

			// The ItemGroup name takes the root's default namespace, so projects with and without
			// the MSBuild namespace both match. Nested ItemGroups are not searched.
			var listOfFiles = from itemGroup in root.Elements(ns + "ItemGroup")
							  from x in itemGroup.Elements()
							  where x.Attribute("Include") != null
							  select x;

			foreach (var file in listOfFiles)
			{
				ProcessElement(file);
			}

			// Saving comes last because ProcessFileItem edits the loaded XML in memory.
			string outProjectFilePath = Path.Combine(_outputDir, Path.GetFileName(_sourceProjectFilePath));
			root.Save(outProjectFilePath);
		}


		private void ProcessElement(XElement element)
		{
			string itemTypeName = element.Name.LocalName;

			switch (itemTypeName)
			{
				case "EmbeddedResource":
				case "Compile":
				case "Content":
				case "None":
					ProcessFileItem(element);
					break;
			}
		}


		private void ProcessFileItem(XElement element)
		{
			var includeAtt = element.Attributes().First(x => x.Name.LocalName == "Include");
			string origFileRelPath = includeAtt.Value;
			// Include paths are relative to the folder holding the project file.
			string origFilePath = Path.Combine(SourceProjectDirectory, origFileRelPath);

			string newFileRelPath = origFileRelPath;

			XElement linkElement = element.Elements().FirstOrDefault(x => x.Name.LocalName == "Link");

			if (linkElement != null)
			{
				// For example, Include "..\Shared\Util.cs" with Link "Common\Util.cs" becomes
				// Include "Common\Util.cs" and is copied to Common\Util.cs in the output folder.
				newFileRelPath = linkElement.Value;
				includeAtt.Value = newFileRelPath;

				linkElement.Remove();
			}

			string outFilePath = Path.Combine(_outputDir, newFileRelPath);
			// The path relative to the output folder shows whether the target escapes it.
			string outFileRelPath = Path.GetRelativePath(_outputDir, outFilePath);


			// Items whose Include path names no existing file, or whose copy would land outside the
			// output folder, stay in the project but are not copied.
			if (File.Exists(origFilePath) && !outFileRelPath.StartsWith(".." + Path.DirectorySeparatorChar) && !Path.IsPathRooted(outFileRelPath))
			{
				string outFileDir = Path.GetDirectoryName(outFilePath);

				if (!Directory.Exists(outFileDir))
					Directory.CreateDirectory(outFileDir);

				// Copying does not overwrite, so two items with the same target throw on the
				// second copy.
				File.Copy(origFilePath, outFilePath);
			}
		}
	}
}
