using System;
using System.Drawing;
using System.Collections.Generic;
using System.IO;

namespace PictureMedley
{
	/// <summary>
	/// Callers must set ProgressPanel before Start, as every path, including the finally block,
	/// uses it.
	/// </summary>
	class ImageLibrary : IProgressPanelClient
	{
		private String[] _fileNames;
		private String _targetRoot;
		private String _sourceRoot;
		private ProgressPanel _progressPanel;

		public ImageLibrary(string[] fileNames, string targetRoot)
		{
			_fileNames = fileNames;
			_targetRoot = targetRoot;
		}

		public void Start()
		{
			try
			{
                List<string> imageFiles = new List<string>();

				// Loose files are gathered and processed last as one batch with no source root, so
				// they land flat in the target folder.
				foreach (String sourceFile in _fileNames)
                    if (File.Exists(sourceFile))
                        imageFiles.Add(sourceFile);
                    else
                        GenerateLibrary(ImageHelper.GetFileNames(new[] { sourceFile }), sourceFile);

                GenerateLibrary(imageFiles, "");
            }
			catch (System.Threading.ThreadAbortException)
			{
			}
			catch (System.Exception e)
			{
				MedleyEngine.ShowWarning(e, "Unable to save medley");
			}
			finally
			{
                _progressPanel.Running = false;
			}
		}

		/// <summary>
		/// Copying to an array fixes the set of files before processing starts.
		/// </summary>
		private void GenerateLibrary(List<string> files, String sourceRoot)
		{
			_sourceRoot = sourceRoot;
			if (files.Count > 0)
			{
                String[] allFiles = new String[files.Count];
                files.CopyTo(allFiles);

				_progressPanel.SetRange(0, 0, files.Count);

                _progressPanel.SetStatus(string.Format("Creating Image Library{0}...", sourceRoot.Length > 0 ? " for " + sourceRoot : ""));

				foreach (String file in allFiles)
					CreateLibraryEntry(file);
			}
		}

		private void CreateLibraryEntry(String input)
		{
			// Braces in the file and folder names are doubled, so String.Format below keeps them as
			// they are and fills in only the number.
			String name = Path.GetFileName(input).Replace("{", "{{").Replace("}", "}}");
			String template = Path.GetFileNameWithoutExtension(name) + " (small{0})" + Path.GetExtension(name);
			String path = _targetRoot;

			// building up an output path from the hierarchical structure of the source file
			if (_sourceRoot.Length > 0)
			{
				// The relative path is taken from the parent of the source root, so the chosen
				// folder's own name is kept as the first level under the target.
				if (input.StartsWith(_sourceRoot))
				{
					String relativePath = Path.GetFullPath(input).Remove(0, Path.GetDirectoryName(_sourceRoot).Length).TrimStart(new[] { Path.DirectorySeparatorChar });
					path = Path.Combine(_targetRoot, Path.GetDirectoryName(relativePath));
				}
				else
				{
					// Inputs outside the root, such as shortcut targets, go into a folder named
					// after the root.
					path = Path.Combine(_targetRoot, Path.GetFileName(_sourceRoot));
				}

				if (!Directory.Exists(path))
					Directory.CreateDirectory(path);
			}

			// Here we merge path with template
			template = Path.Combine(path.Replace("{", "{{").Replace("}", "}}"), template);

			// Now we look for a free name, numbering the copy if the name is already taken
			int index = 1;
			// First try "name (small).ext", then "name (small 1).ext", "(small 2)" and so on until
			// a free name is found; existing outputs are never overwritten.
			String outputFile = String.Format(template, "");
			while (File.Exists(outputFile))
				outputFile = String.Format(template, " " + index++);

			ImageHelper.GenerateImage(200, input, outputFile);
			_progressPanel.IncrementStatus();
		}

		public ProgressPanel ProgressPanel
		{
			get
			{
				return _progressPanel;
			}
			set
			{
				_progressPanel = value;
			}
		}
	}
}
