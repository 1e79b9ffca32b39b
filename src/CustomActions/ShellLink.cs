using System;
using System.IO;
using System.Text;

namespace CustomActions
{
    /// <summary>
    /// A Windows shell link (.lnk), written and read in managed code: the header, a LinkInfo holding the
    /// target as its local base path, then the description and the working directory.
    /// </summary>
    class ShellLink
    {
        public enum LinkDisplayMode
        {
            edmNormal = 1
        }

        public bool Directory;
        public string Target;
        public string WorkingDirectory;
        public string Description;
        public LinkDisplayMode DisplayMode;

        public ShellLink()
        {
        }

        public ShellLink(string linkFile)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(linkFile), Encoding.Default))
            {
                reader.BaseStream.Position = 24;
                Directory = reader.ReadInt32() == 0x10;
                reader.BaseStream.Position = 60;
                DisplayMode = (LinkDisplayMode)reader.ReadInt32();
                reader.BaseStream.Position = 76 + 0x1C + 0x11;     // the local base path, after LinkInfo's header and VolumeID
                Target = "";
                for (char c = reader.ReadChar(); c != 0; c = reader.ReadChar())
                    Target += c;
                reader.ReadByte();                                  // empty common path suffix
                Description = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadUInt16() * 2));
                WorkingDirectory = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadUInt16() * 2));
            }
        }

        public void Save(string linkFile)
        {
            byte[] target = Encoding.Default.GetBytes(Target);

            using (BinaryWriter writer = new BinaryWriter(File.Create(linkFile)))
            {
                writer.Write(0x4C);
                writer.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
                writer.Write(0x02 | 0x04 | 0x10 | 0x80);    // HasLinkInfo, HasName, HasWorkingDir, IsUnicode
                writer.Write(Directory ? 0x10 : 0x80);
                writer.Write(new byte[32]);                 // times, file size, icon index
                writer.Write((int)DisplayMode);
                writer.Write(new byte[12]);                 // hot key, reserved
                // LinkInfo: its size and header size, VolumeIDAndLocalBasePath, the offsets of the VolumeID, the local
                // base path, no network link and the common path suffix; the VolumeID: its size, DRIVE_FIXED, serial
                // number and label offset
                foreach (int value in new[] { 0x2D + target.Length + 2, 0x1C, 1, 0x1C, 0x2D, 0, 0x2D + target.Length + 1, 0x11, 3, 0, 0x10 })
                    writer.Write(value);
                writer.Write((byte)0);                      // empty volume label
                writer.Write(target);
                writer.Write((short)0);                     // end of the path, empty common path suffix
                foreach (string value in new[] { Description, WorkingDirectory })
                {
                    writer.Write((ushort)value.Length);
                    writer.Write(Encoding.Unicode.GetBytes(value));
                }
                writer.Write(0);                            // terminal block
            }
        }
    }
}
