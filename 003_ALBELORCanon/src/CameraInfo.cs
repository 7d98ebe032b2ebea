/*
 * Holds a camera's name and port and serializes them as two length-prefixed strings; Read expects
 * the order Write produces.
 */
namespace ALBELOR.Canon
{
    using System.IO;

    public class CameraInfo
    {
        public string Name;
        public string Port;

        public void Write(
            BinaryWriter writer)
        {
            writer.Write(Name);
            writer.Write(Port);
        }

        public void Read(
            BinaryReader reader)
        {
            Name = reader.ReadString();
            Port = reader.ReadString();
        }
    }
}
