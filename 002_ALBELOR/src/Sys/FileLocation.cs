namespace ALBELOR.Sys
{
    /// <summary>
    /// A position in a text file, written as "path(line,pos)".
    /// </summary>
    public class FileLocation
    {
        public string FilePath;
        public int Line;
        public int Pos;

        public FileLocation(string filePath, int line, int pos)
        {
            FilePath = filePath;
            Line = line;
            Pos = pos;
        }

        /// <summary>
        /// No checks: ComposePath("a.cs", 3, 7) gives "a.cs(3,7)", and a null path gives "(3,7)".
        /// </summary>
        public static string ComposePath(string filePath, int line, int pos)
        {
            return $"{filePath}({line},{pos})";
        }

        public override string ToString()
        {
            return ComposePath(FilePath, Line, Pos);
        }
    }
}
