// Stand-in for the Gajatko IniFiles library, which no package registry here serves. It keeps the
// file's lines as they are read, and finds sections and keys in them without regard to case.
using System;
using System.Collections.Generic;
using System.IO;

namespace Gajatko.IniFiles
{
	public class IniFile
	{
		internal List<string> lines = new List<string>();

		/// <summary>
		/// A missing file gives an empty IniFile when createIfMissing is true, else null.
		/// </summary>
		public static IniFile FromFile(string path, bool createIfMissing) {
			if (!File.Exists(path)) {
				return createIfMissing ? new IniFile() : null;
			}
			IniFile ini = new IniFile();
			ini.lines.AddRange(File.ReadAllLines(path));
			return ini;
		}

		/// <summary>
		/// The section of that name, added at the end of the file when missing.
		/// </summary>
		public IniSection this[string name] {
			get {
				if (FindSection(name) < 0) {
					lines.Add("[" + name + "]");
				}
				return new IniSection(this, name);
			}
		}

		/// <summary>
		/// Writes sections as [name] and keys as key=value. Leading whitespace stays only when
		/// preserveIndentation is true; comments and blank lines stay as they are.
		/// </summary>
		public void Format(bool preserveIndentation) {
			for (int i = 0; i < lines.Count; i++) {
				string indent = preserveIndentation ? lines[i].Substring(0, lines[i].Length - lines[i].TrimStart().Length) : "";
				string name = SectionName(lines[i]);
				string key = KeyName(lines[i]);
				if (name != null) {
					lines[i] = indent + "[" + name + "]";
				} else if (key != null) {
					lines[i] = indent + key + "=" + Value(lines[i]);
				}
			}
		}

		public void Save(string path) {
			File.WriteAllLines(path, lines.ToArray());
		}

		/// <summary>
		/// The index of the section's [name] line, or -1.
		/// </summary>
		internal int FindSection(string name) {
			return lines.FindIndex(delegate(string line) { return string.Equals(SectionName(line), name, StringComparison.OrdinalIgnoreCase); });
		}

		internal static string SectionName(string line) {
			string trimmed = line.Trim();
			if (trimmed.StartsWith("[") && trimmed.EndsWith("]")) {
				return trimmed.Substring(1, trimmed.Length - 2).Trim();
			}
			return null;
		}

		/// <summary>
		/// The key of a key=value line, or null for a section, comment or blank line.
		/// </summary>
		internal static string KeyName(string line) {
			string trimmed = line.Trim();
			if (trimmed.StartsWith(";") || trimmed.StartsWith("#") || trimmed.IndexOf('=') < 0 || SectionName(line) != null) {
				return null;
			}
			return trimmed.Substring(0, trimmed.IndexOf('=')).Trim();
		}

		internal static string Value(string line) {
			return line.Substring(line.IndexOf('=') + 1).Trim();
		}
	}

	public class IniSection
	{
		private IniFile ini;
		private string name;

		internal IniSection(IniFile ini, string name) {
			this.ini = ini;
			this.name = name;
		}

		/// <summary>
		/// Get gives the value, or null when the key is missing. Set replaces the value in place,
		/// or adds key=value at the end of the section; null is stored as empty.
		/// </summary>
		public string this[string key] {
			get {
				int i = FindKey(key);
				return i < 0 ? null : IniFile.Value(ini.lines[i]);
			}
			set {
				int i = FindKey(key);
				if (i >= 0) {
					ini.lines[i] = ini.lines[i].Substring(0, ini.lines[i].IndexOf('=') + 1) + value;
				} else {
					int last = ini.FindSection(name);
					for (int j = last + 1; j < ini.lines.Count && IniFile.SectionName(ini.lines[j]) == null; j++) {
						if (IniFile.KeyName(ini.lines[j]) != null) {
							last = j;
						}
					}
					ini.lines.Insert(last + 1, key + "=" + value);
				}
			}
		}

		/// <summary>
		/// The value, or defaultValue when the key is missing or empty.
		/// </summary>
		public string this[string key, string defaultValue] {
			get {
				string value = this[key];
				return string.IsNullOrEmpty(value) ? defaultValue : value;
			}
		}

		/// <summary>
		/// The index of the key's line within this section, or -1.
		/// </summary>
		private int FindKey(string key) {
			for (int i = ini.FindSection(name) + 1; i < ini.lines.Count && IniFile.SectionName(ini.lines[i]) == null; i++) {
				if (string.Equals(IniFile.KeyName(ini.lines[i]), key, StringComparison.OrdinalIgnoreCase)) {
					return i;
				}
			}
			return -1;
		}
	}
}
