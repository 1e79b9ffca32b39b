using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CustomActions
{
    /// <summary>
    /// Writes and reads a Windows shell link (.lnk) in managed code: the header, a LinkInfo
    /// holding the target as its local base path, and the description and working directory
    /// as string data.
    /// </summary>
    class ShellLink
    {
        public enum LinkDisplayMode
        {
            edmNormal = 1
        }

        private const int HasLinkInfo = 0x02;
        private const int HasName = 0x04;
        private const int HasWorkingDir = 0x10;
        private const int IsUnicode = 0x80;
        private const int LinkInfoHeaderSize = 0x1C;
        private const int VolumeIDSize = 0x11;
        private static readonly Guid LinkCLSID = new Guid("00021401-0000-0000-C000-000000000046");

        public bool Directory;
        public string Target;
        public string WorkingDirectory;
        public string Description;
        public LinkDisplayMode DisplayMode = LinkDisplayMode.edmNormal;

        public ShellLink()
        {
        }

        public ShellLink(string linkFile)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(linkFile)))
            {
                reader.BaseStream.Position = 20;
                int flags = reader.ReadInt32();
                Directory = (reader.ReadInt32() & 0x10) != 0;
                reader.BaseStream.Position = 60;
                DisplayMode = (LinkDisplayMode)reader.ReadInt32();
                reader.BaseStream.Position = 76;

                if ((flags & HasLinkInfo) != 0)
                {
                    long start = reader.BaseStream.Position;
                    int size = reader.ReadInt32();
                    reader.BaseStream.Position = start + 16;   // LocalBasePathOffset
                    reader.BaseStream.Position = start + reader.ReadInt32();
                    List<byte> path = new List<byte>();
                    for (byte b = reader.ReadByte(); b != 0; b = reader.ReadByte())
                        path.Add(b);
                    Target = Encoding.Default.GetString(path.ToArray());
                    reader.BaseStream.Position = start + size;
                }
                if ((flags & HasName) != 0)
                    Description = ReadString(reader);
                if ((flags & HasWorkingDir) != 0)
                    WorkingDirectory = ReadString(reader);
            }
        }

        public void Save(string linkFile)
        {
            byte[] target = Encoding.Default.GetBytes(Target ?? "");
            int localBasePathOffset = LinkInfoHeaderSize + VolumeIDSize;
            int commonPathSuffixOffset = localBasePathOffset + target.Length + 1;

            using (BinaryWriter writer = new BinaryWriter(File.Create(linkFile)))
            {
                writer.Write(0x4C);
                writer.Write(LinkCLSID.ToByteArray());
                writer.Write(HasLinkInfo | HasName | HasWorkingDir | IsUnicode);
                writer.Write(Directory ? 0x10 : 0x80);
                writer.Write(new byte[24]);     // creation, access and write times
                writer.Write(0);                // file size
                writer.Write(0);                // icon index
                writer.Write((int)DisplayMode);
                writer.Write(new byte[12]);     // hot key and reserved fields

                writer.Write(commonPathSuffixOffset + 1);
                writer.Write(LinkInfoHeaderSize);
                writer.Write(1);                // VolumeIDAndLocalBasePath
                writer.Write(LinkInfoHeaderSize);
                writer.Write(localBasePathOffset);
                writer.Write(0);                // no common network relative link
                writer.Write(commonPathSuffixOffset);
                writer.Write(VolumeIDSize);
                writer.Write(3);                // DRIVE_FIXED
                writer.Write(0);                // drive serial number
                writer.Write(0x10);             // volume label offset
                writer.Write((byte)0);          // empty volume label
                writer.Write(target);
                writer.Write((byte)0);
                writer.Write((byte)0);          // empty common path suffix

                WriteString(writer, Description);
                WriteString(writer, WorkingDirectory);
                writer.Write(0);                // terminal block
            }
        }

        private static string ReadString(BinaryReader reader)
        {
            int count = reader.ReadUInt16();
            return Encoding.Unicode.GetString(reader.ReadBytes(count * 2));
        }

        private static void WriteString(BinaryWriter writer, string value)
        {
            value = value ?? "";
            writer.Write((ushort)value.Length);
            writer.Write(Encoding.Unicode.GetBytes(value));
        }
    }
}
