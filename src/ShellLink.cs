using System;
using System.IO;
using System.Text;

namespace WindAlarm
{
	/// <summary>
	/// Reads and writes a shortcut file in the Shell Link (.lnk) binary format: a 76-byte header,
	/// the LinkInfo with the target's local path, and the Unicode string data.
	/// </summary>
	public class ShellLink
	{
		private static readonly byte[] linkClsid = new Guid("00021401-0000-0000-C000-000000000046").ToByteArray();
		private const int HasLinkTargetIDList = 0x1;
		private const int HasLinkInfo = 0x2;
		private const int HasName = 0x4;
		private const int HasRelativePath = 0x8;
		private const int HasWorkingDir = 0x10;
		private const int HasArguments = 0x20;
		private const int HasIconLocation = 0x40;
		private const int IsUnicode = 0x80;

		public string ShortCutFile = string.Empty;
		public string Target = string.Empty;
		public string WorkingDirectory = string.Empty;
		public string Arguments = string.Empty;
		public string Description = string.Empty;
		public string IconPath = string.Empty;
		public int IconIndex = 0;

		public void Open(string file) {
			ShortCutFile = file;
			Target = WorkingDirectory = Arguments = Description = IconPath = string.Empty;
			using (BinaryReader reader = new BinaryReader(File.OpenRead(file))) {
				byte[] header = reader.ReadBytes(76);
				if (header.Length < 76 || BitConverter.ToInt32(header, 0) != 76)
					throw new InvalidDataException(file + " is not a shell link");
				int flags = BitConverter.ToInt32(header, 20);
				IconIndex = BitConverter.ToInt32(header, 56);
				if ((flags & HasLinkTargetIDList) != 0)
					reader.ReadBytes(reader.ReadUInt16());
				if ((flags & HasLinkInfo) != 0) {
					byte[] info = reader.ReadBytes(reader.ReadInt32() - 4);
					// Offsets in the LinkInfo count from its size field, which is already read.
					int infoFlags = BitConverter.ToInt32(info, 4);
					if ((infoFlags & 1) != 0)
						Target = ReadAnsi(info, BitConverter.ToInt32(info, 12) - 4) + ReadAnsi(info, BitConverter.ToInt32(info, 20) - 4);
				}
				Encoding enc = (flags & IsUnicode) != 0 ? Encoding.Unicode : Encoding.Default;
				int charSize = (flags & IsUnicode) != 0 ? 2 : 1;
				if ((flags & HasName) != 0)
					Description = ReadString(reader, enc, charSize);
				if ((flags & HasRelativePath) != 0)
					ReadString(reader, enc, charSize);
				if ((flags & HasWorkingDir) != 0)
					WorkingDirectory = ReadString(reader, enc, charSize);
				if ((flags & HasArguments) != 0)
					Arguments = ReadString(reader, enc, charSize);
				if ((flags & HasIconLocation) != 0)
					IconPath = ReadString(reader, enc, charSize);
			}
		}

		public void Save() {
			int flags = HasLinkInfo | IsUnicode;
			if (!string.IsNullOrEmpty(Description)) flags |= HasName;
			if (!string.IsNullOrEmpty(WorkingDirectory)) flags |= HasWorkingDir;
			if (!string.IsNullOrEmpty(Arguments)) flags |= HasArguments;
			if (!string.IsNullOrEmpty(IconPath)) flags |= HasIconLocation;
			using (BinaryWriter writer = new BinaryWriter(File.Create(ShortCutFile))) {
				// Header: size, class id, flags, attributes (normal), three file times, file size,
				// icon index, show command (normal), hot key and reserved fields.
				writer.Write(76);
				writer.Write(linkClsid);
				writer.Write(flags);
				writer.Write(0x80);
				writer.Write(new byte[28]);
				writer.Write(IconIndex);
				writer.Write(1);
				writer.Write(new byte[12]);
				// LinkInfo: a 0x1C-byte header, a VolumeID for a fixed drive with an empty label,
				// the local base path and an empty common path suffix.
				byte[] path = Encoding.Default.GetBytes(Target + "\0");
				writer.Write(0x1C + 0x11 + path.Length + 1);
				writer.Write(0x1C);
				writer.Write(1);
				writer.Write(0x1C);
				writer.Write(0x1C + 0x11);
				writer.Write(0);
				writer.Write(0x1C + 0x11 + path.Length);
				writer.Write(0x11);
				writer.Write(3);
				writer.Write(0);
				writer.Write(0x10);
				writer.Write((byte)0);
				writer.Write(path);
				writer.Write((byte)0);
				if ((flags & HasName) != 0) WriteString(writer, Description);
				if ((flags & HasWorkingDir) != 0) WriteString(writer, WorkingDirectory);
				if ((flags & HasArguments) != 0) WriteString(writer, Arguments);
				if ((flags & HasIconLocation) != 0) WriteString(writer, IconPath);
				// Terminal block of the extra data.
				writer.Write(0);
			}
		}

		private static string ReadAnsi(byte[] data, int offset) {
			int end = Array.IndexOf(data, (byte)0, offset);
			return Encoding.Default.GetString(data, offset, (end < 0 ? data.Length : end) - offset);
		}

		private static string ReadString(BinaryReader reader, Encoding enc, int charSize) {
			int count = reader.ReadUInt16();
			return enc.GetString(reader.ReadBytes(count * charSize));
		}

		private static void WriteString(BinaryWriter writer, string s) {
			writer.Write((ushort)s.Length);
			writer.Write(Encoding.Unicode.GetBytes(s));
		}
	}
}
