using System;
using System.Collections;
using System.IO;
using System.Text;

namespace EditVoicepack
{
	/// <summary>
	/// Reads values from an ini style file, such as the aircraft.cfg files of Flight Simulator.
	/// Section and key names are matched without regard to case. A line starting with ';' or
	/// '//' is a comment, and so is the rest of a line after ';' or '//'.
	/// </summary>
	public class IniApiWrapper
	{
		private string path;
		/// <summary>
		/// Upper-cased section name -> Hashtable of upper-cased key name -> value.
		/// </summary>
		private Hashtable sections = new Hashtable();

		public IniApiWrapper(string iniPath)
		{
			path = iniPath;

			StreamReader reader = new StreamReader(path, Encoding.Default);
			try
			{
				Hashtable keys = null;
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					int commentStart = line.IndexOf(";");
					int slashCommentStart = line.IndexOf("//");
					if ((slashCommentStart >= 0) && ((commentStart < 0) || (slashCommentStart < commentStart)))
					{
						commentStart = slashCommentStart;
					}
					if (commentStart >= 0)
					{
						line = line.Substring(0, commentStart);
					}
					line = line.Trim();

					if (line.StartsWith("[") && line.EndsWith("]"))
					{
						string sectionName = line.Substring(1, line.Length - 2).Trim().ToUpper();
						keys = (Hashtable)sections[sectionName];
						if (keys == null)
						{
							keys = new Hashtable();
							sections.Add(sectionName, keys);
						}
					}
					else if (keys != null)
					{
						int equalSign = line.IndexOf("=");
						if (equalSign > 0)
						{
							string key = line.Substring(0, equalSign).Trim().ToUpper();
							string value = line.Substring(equalSign + 1).Trim();
							// Matching quotes around a value are removed, as the Windows ini
							// functions do.
							if ((value.Length >= 2) &&
								((value.StartsWith("\"") && value.EndsWith("\"")) ||
								(value.StartsWith("'") && value.EndsWith("'"))))
							{
								value = value.Substring(1, value.Length - 2);
							}
							// The first occurrence of a key wins.
							if (!keys.Contains(key))
							{
								keys.Add(key, value);
							}
						}
					}
				}
			}
			finally
			{
				reader.Close();
			}
		}

		/// <summary>
		/// The value of the key in the section, or null when the file has no such key.
		/// </summary>
		public string IniReadValue(string section, string key)
		{
			Hashtable keys = (Hashtable)sections[section.ToUpper()];
			if (keys == null)
			{
				return null;
			}
			return (string)keys[key.ToUpper()];
		}
	}
}
