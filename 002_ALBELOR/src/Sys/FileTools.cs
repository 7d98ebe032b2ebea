/*
 * Provides file and directory helpers: a temporary file removed on dispose, recursive copy and
 * move with merging and filtering, retrying moves and deletes, timestamp copying, path string
 * helpers, and change-aware text writing with an optional backup. The directory copy routines
 * recurse on themselves for each subdirectory. The file copy helpers delegate to CopyFileWithDate.
 * MoveWithRetry and DeleteWithRetry wrap their file operations in DoWithRetry. Progress and
 * diagnostics go to Trace.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Linq;

namespace ALBELOR.Sys
{
  /// <summary>
  /// Writes the given text to a file named name in the user's temp directory when constructed, and
  /// deletes that file on Dispose, so it is meant for use in a using block.
  /// </summary>
  public class TempFile : IDisposable
  {
    public string FilePath;

    public TempFile(string name, string text)
    {
      File.WriteAllText(FilePath = Path.Combine(Path.GetTempPath(), name), text);
    }

    public void Dispose()
    {
      File.Delete(FilePath);
    }
  }

  public static class FileTools
  {
    /// <summary>
    /// Replaces each character that the platform rejects in file names with an underscore and keeps
    /// all others, so the length is unchanged; on Windows "a:b?.txt" becomes "a_b_.txt".
    /// </summary>
    public static string SafeFileName(string name)
    {
      var invalid = Path.GetInvalidFileNameChars();
      return new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
    }

    /// <summary>
    /// Moves or copies sourcePath into targetPath, merging into any existing target tree;
    /// FilesProcessed receives progress counts, 1 per file handled, or the whole count at once on
    /// the fast path.
    /// </summary>
    public static void MoveOrCopyDirectoryWithMerge(string sourcePath, string targetPath, bool move = true, Action<int> FilesProcessed = null)
    {
      bool existsTarget = Directory.Exists(targetPath);

      string sourceRootDrive = Path.GetPathRoot(sourcePath);
      string destRootDrive = Path.GetPathRoot(targetPath);
      // Roots are compared case-insensitively, so "C:\x" and "c:\y" count as the same drive and
      // allow a single Directory.Move.
      var sameDrive = string.Equals(sourceRootDrive, destRootDrive, StringComparison.OrdinalIgnoreCase);

      // Fast path: with nothing to merge on the same root, the whole tree is renamed in one
      // operation instead of file by file.
      if (move && !existsTarget && sameDrive)
      {
        string ancestorDir = Path.GetDirectoryName(targetPath);
        if (!Directory.Exists(ancestorDir))
          Directory.CreateDirectory(ancestorDir);

        // Files are counted before the move because the source tree no longer exists afterwards;
        // the count is skipped when nobody listens.
        var fileCount = FilesProcessed != null ? Directory.GetFiles(sourcePath, "*", SearchOption.AllDirectories).Length : 0;
        Directory.Move(sourcePath, targetPath);
        FilesProcessed?.Invoke(fileCount);
        return;
      }

      if (!existsTarget)
        Directory.CreateDirectory(targetPath);

      foreach (string sourceFile in Directory.GetFiles(sourcePath))
      {
        string targetFile = Path.Combine(targetPath, Path.GetFileName(sourceFile));

        if (File.Exists(targetFile))
        {
          FileInfo sourceInfo = new FileInfo(sourceFile);
          FileInfo targetInfo = new FileInfo(targetFile);

          // An existing target of equal length is taken as the same file: when moving, the source
          // copy is deleted, and either way it counts as processed. A target of a different length
          // is deleted and then replaced.
          if (sourceInfo.Length == targetInfo.Length)
          {
            if (move)
            {
              Trace.WriteLine("delete " + sourceFile + " cause " + targetFile + " already exists with same length");
              File.Delete(sourceFile);
            }
            FilesProcessed?.Invoke(1);
            continue;
          }
          else
          {
            Trace.WriteLine("remove existing target file " + targetFile);
            File.Delete(targetFile);
          }

        }

        if (move)
          File.Move(sourceFile, targetFile);
        else
          File.Copy(sourceFile, targetFile);
        FilesProcessed?.Invoke(1);
      }

      // Each subdirectory is merged by a recursive call into the same-named directory under
      // targetPath, passing the same mode and callback.
      foreach (string sourceDirPath in Directory.GetDirectories(sourcePath))
      {
        var targetDirPath = Path.Combine(targetPath, Path.GetFileName(sourceDirPath));
        MoveOrCopyDirectoryWithMerge(sourceDirPath, targetDirPath, move, FilesProcessed);
      }

      // After a move, the source directory is removed only if it is empty; anything left behind is
      // reported as a warning and kept.
      if (move && Directory.Exists(sourcePath))
      {
        var files = Directory.GetFiles(sourcePath);
        var dirs = Directory.GetDirectories(sourcePath);
        if (dirs.Length > 0 || files.Length > 0)
        {
          Trace.WriteLine($"warning!! {sourcePath} still has directories/files [{dirs.Length}/{files.Length}]");
        }
        else
          Directory.Delete(sourcePath);
      }
    }


    /// <summary>
    /// Reads the whole source into memory and writes it to target, overwriting any existing file
    /// there.
    /// </summary>
    public static void CopyBytes(string source, string target)
    {
      Trace.WriteLine("copy bytes " + source + " " + target);
      File.WriteAllBytes(target, File.ReadAllBytes(source));
    }

    /// <summary>
    /// Copies the UTC creation time and last-write time from source onto target.
    /// </summary>
    public static void CloneFileDate(string source, string target)
    {
      File.SetCreationTimeUtc(target, File.GetCreationTimeUtc(source));
      File.SetLastWriteTimeUtc(target, File.GetLastWriteTimeUtc(source));
    }

    public static void Copy(string sourceDir, string targetDir)
    {
      Copy(sourceDir, targetDir, map: null);
    }

    /// <summary>
    /// Bit flags for Copy that can be combined, such as OnlyNewer | Recursive, which is the
    /// default.
    /// </summary>
    [Flags]
    public enum Mode
    {
      None = 0,
      OnlyNewer = 1,
      OnlyChanged = 2,
      Recursive = 4,
      Debug = 16,
    }
    /// <summary>
    /// Copies the files of sourceDir into targetDir and, when Recursive is set, each subdirectory.
    /// map can redirect a target path by returning another path, or skip the item by returning
    /// null. It is called once per directory, with both paths ending in a separator, and once per
    /// file.
    /// </summary>
    public static void Copy(string sourceDir, string targetDir, Func<string, string, string> map, Mode mode = Mode.OnlyNewer | Mode.Recursive)
    {
      bool debug = mode.HasFlag(Mode.Debug);
      bool onlyNewer = mode.HasFlag(Mode.OnlyNewer);
      bool onlyChanged = mode.HasFlag(Mode.OnlyChanged);
      bool rec = mode.HasFlag(Mode.Recursive);

      if (!Directory.Exists(sourceDir))
      {
        Trace.WriteLine("could not find " + sourceDir + " to copy to " + targetDir);
        return;
      }

      if (map != null)
      {
        // The mapped directory becomes the base for this level and for its children, so a child is
        // mapped again under the redirected parent.
        targetDir = map(sourceDir + Path.DirectorySeparatorChar, targetDir + Path.DirectorySeparatorChar);
        if (targetDir == null)
        {
          if (debug) Trace.WriteLine("map ignores " + sourceDir);
          return;
        }
      }

      foreach (string file in Directory.GetFiles(sourceDir))
      {
        string targetFile = Path.Combine(targetDir, Path.GetFileName(file));

        if (map != null)
        {
          targetFile = map(file, targetFile);
        }

        if (targetFile == null)
        {
          if (debug) Trace.WriteLine("map ignores " + file);
          continue;
        }

        // Stops the whole copy with an exception when a mapping sends a file onto itself.
        if (targetFile == file)
          throw new Exception("cannot copy " + targetFile + " to itself");

        // With both flags set, OnlyNewer is tested first: the file is copied only if its write
        // time is strictly later than the target's. OnlyChanged then skips files whose length and
        // write time both match.
        if ((onlyNewer || onlyChanged) && File.Exists(targetFile))
        {
          if (onlyNewer && File.GetLastWriteTimeUtc(file) <= File.GetLastWriteTimeUtc(targetFile))
          {
            if (debug)
              Trace.WriteLine("not newer " + file + " <= " + targetFile);
            continue;
          }
          if (onlyChanged)
          {
            var thisInfo = new FileInfo(file);
            var targetInfo = new FileInfo(targetFile);

            if (thisInfo.Length == targetInfo.Length && thisInfo.LastWriteTimeUtc == targetInfo.LastWriteTimeUtc)
            {
              if (debug)
                Trace.WriteLine("not changed " + file + " == " + targetFile);
              continue;
            }
          }
        }

        // The target directory is created only when a file is actually copied, so an empty
        // directory, or one whose files are all filtered out, creates no target directory.
        if (!Directory.Exists(targetDir))
        {
          if (debug)
            Trace.WriteLine("create dir " + targetDir);
          Directory.CreateDirectory(targetDir);
        }

        if (debug)
          Trace.WriteLine("copy " + file + " => " + targetFile);
        CopyFileWithDate(file, targetFile);
      }

      if (rec)
        foreach (string childDir in Directory.GetDirectories(sourceDir))
        {
          string name = Path.GetFileName(childDir);
          // Subdirectories whose name starts with a dot, such as ".git", are never copied.
          if (name.StartsWith("."))
          {
            if (debug)
              Trace.WriteLine("skip " + childDir);
            continue;
          }
          Copy(childDir, Path.Combine(targetDir, name), map, mode);
        }

    }

    /// <summary>
    /// Overwrites destFile with a copy of sourceFile, passes it to FileCopy.SetWriteable, and sets
    /// its creation time to utcDate.
    /// </summary>
    public static void CopyFileWithDate(string sourceFile, string destFile, DateTime utcDate)
    {
      File.Copy(sourceFile, destFile, overwrite: true);

      FileCopy.SetWriteable(destFile);

      File.SetCreationTimeUtc(destFile, utcDate);
    }

    public static void CopyFileWithDate(string sourceFile, string destFile)
    {
      // Uses the source's own creation time as the date for the copy.
      CopyFileWithDate(sourceFile, destFile, File.GetCreationTimeUtc(sourceFile));
    }

    /// <summary>
    /// Copies sourcePath to destPath, or into destPath when that is a directory. An existing target
    /// is replaced only if its local last-write time is older than the source's. Returns true when
    /// a copy was made and false when an up-to-date target was kept.
    /// </summary>
    public static bool CopyFileIfNewer(string sourcePath, string destPath)
    {
      if (Directory.Exists(destPath))
      {
        destPath = Path.Combine(destPath, Path.GetFileName(sourcePath));
      }

      if (File.Exists(destPath) && File.GetLastWriteTime(destPath) < File.GetLastWriteTime(sourcePath))
      {
        File.Delete(destPath);
      }

      if (File.Exists(destPath))
      {
        return false;
      }
      else
      {
        CopyFileWithDate(sourcePath, destPath);
        return true;
      }

    }

    const int RetryCount = 30;

    /// <summary>
    /// Runs action until it succeeds. After each exception it waits one second and tries again, for
    /// up to retryCount retries. With the default 30, that is at most 31 attempts and about 30
    /// seconds of waiting, and then the last exception is rethrown. Only the first error and the
    /// final outcome are logged.
    /// </summary>
    public static void DoWithRetry(Action action, string info, int retryCount = RetryCount)
    {
      int count = 0;
      while (true)
      {
        try
        {
          action();
          if (count > 0)
            Trace.WriteLine($"success {info} retries:{count}");
          else
            Trace.WriteLine($"success " + info);
          break;
        }
        catch (Exception pex)
        {
          if (count == 0)
            Trace.WriteLine($"error {info}, retrying... ({pex.Message})");

          if (count >= retryCount)
          {
            Trace.WriteLine("fail " + info + ": " + pex.Message);

            throw;
          }
          count++;

          System.Threading.Thread.Sleep(1000);

        }
      }
    }

    public static void MoveWithRetry(string tempFile, string finalFile, int retryCount = RetryCount)
    {
      DoWithRetry(() =>
      {
        // An existing final file is deleted first because File.Move fails when its destination
        // already exists.
        if (File.Exists(finalFile))
        {
          File.Delete(finalFile);
        }

        File.Move(tempFile, finalFile);
      }, "move " + tempFile + " => " + finalFile, retryCount);
    }

    public static void DeleteWithRetry(string tempFile, int retryCount = RetryCount)
    {
      DoWithRetry(() =>
      {
        if (File.Exists(tempFile))
        {
          File.Delete(tempFile);
        }
        File.Delete(tempFile);
      }, "delete " + tempFile, retryCount);
    }

    /// <summary>
    /// Returns the latest UTC last-write time among the files, or DateTime.MinValue for an empty
    /// sequence.
    /// </summary>
    public static DateTime GetLatestModificationDate(IEnumerable<string> files)
    {
      DateTime date = DateTime.MinValue;
      foreach (string path in files)
      {
        DateTime time = File.GetLastWriteTimeUtc(path);
        if (time > date)
          date = time;
      }
      return date;
    }

    /// <summary>
    /// Appends the primary separator unless the path already ends with either separator. Null and
    /// empty paths are returned unchanged; "C:\a" becomes "C:\a\".
    /// </summary>
    public static string MakePathEndOnSeparator(string path)
    {
      int length = path?.Length ?? 0;

      if (length > 0)
      {
        var lastChar = path[length - 1];
        if (lastChar != Path.DirectorySeparatorChar && lastChar != Path.AltDirectorySeparatorChar)
          return path + Path.DirectorySeparatorChar;
      }

      return path;
    }

    /// <summary>
    /// returns childDir without the baseDir a the beginning
    /// </summary>
    public static string GetRelativePath(string baseDir, string childDir)
    {
      // Adding the separator keeps "C:\a" from matching "C:\ab\x"; with it, "C:\a" and
      // "C:\a\b\c.txt" yield "b\c.txt".
      if (baseDir.Last() != Path.DirectorySeparatorChar)
        baseDir += Path.DirectorySeparatorChar;
      if (!childDir.StartsWith(baseDir))
        throw new Exception(childDir + " does not start with " + baseDir);
      return childDir.Substring(baseDir.Length);
    }

    /// <summary>
    /// Adds an Allow rule for full control to the file's ACL for the account that the world SID
    /// translates to on this machine. Failures while reading or writing the ACL are logged and
    /// swallowed, while errors from the name translation are not caught.
    /// </summary>
    public static void SetFullAccessForEveryOneOnFile(string file)
    {
      SecurityIdentifier everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
      string identityEveryone = (everyone.Translate(typeof(NTAccount)) as NTAccount).ToString();
      try
      {
        var fileInfo = new FileInfo(file);
        var FS = fileInfo.GetAccessControl();

        var rule = new FileSystemAccessRule(identityEveryone, FileSystemRights.FullControl, AccessControlType.Allow);
        FS.AddAccessRule(rule);
        fileInfo.SetAccessControl(FS);
      }
      catch (Exception pex)
      {
        Trace.WriteLine("error setting world full right on " + file + ": " + pex.ToString());
      }
    }

    /// <summary>
    /// Writes text to path and returns true. It returns false without touching anything when
    /// onlyIfChanged is set and the file already holds exactly this text.
    /// </summary>
    public static bool WriteAllText(string text, string path, bool onlyIfChanged, bool withBackup)
    {
      if (onlyIfChanged && File.Exists(path))
      {
        var originalText = File.ReadAllText(path);
        if (originalText == text)
          return false;
      }
      if (withBackup && File.Exists(path))
      {
        var originalDate = File.GetLastWriteTime(path);
        // The backup name replaces the extension with the old file's local last-write time in the
        // pattern yyyyMMdd-HHmmss followed by .bak, so "report.txt" becomes
        // "report.<timestamp>.bak".
        var backupPath = Path.ChangeExtension(path, originalDate.ToString("yyyyMMdd-HHmmss.bak"));
        File.Move(path, backupPath);
      }

      File.WriteAllText(path, text);
      return true;
    }
  }
}
