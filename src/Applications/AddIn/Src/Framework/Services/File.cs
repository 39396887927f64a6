/*
 * Wraps a path and works out its name, folder, existence and content checksum at each read. Two
 * files are equal when their paths resolve to the same full path, and the hash code is built from
 * that same path so it agrees with Equals.
 */
using System;
using System.Security.Cryptography;
using Autodesk.DataManagement.Addin.Framework.Currency;

namespace Autodesk.DataManagement.Addin.Framework.Services
{
    /// <summary>
    /// A local file, equal to another with the same full path.
    /// </summary>
    public class File : IFile
    {
        public File(string fullPathName)
        {
            FullPathName = fullPathName;
        }

        public string FullPathName { get; set; }

        public string Name
        {
            get
            {
                return System.IO.Path.GetFileName(FullPathName);
            }
        }

        public string Path
        {
            get
            {
                return System.IO.Path.GetDirectoryName(FullPathName);
            }
        }

        public bool Exists
        {
            get
            {
                // Checked on every read, so it follows the disk.
                return System.IO.File.Exists(FullPathName);
            }
        }

        /// <summary>
        /// Checksum of the content; null when the file does not exist.
        /// </summary>
        public string Checksum
        {
            get
            {
                // Reads the whole file on each call and returns the SHA-256 as 64 uppercase hex
                // characters.
                return Exists ? Convert.ToHexString(SHA256.HashData(System.IO.File.ReadAllBytes(FullPathName))) : null;
            }
        }

        public override bool Equals(object obj)
        {
            IFile other = obj as IFile;
            // Accepts any IFile; a relative path resolves against the process's current folder, so
            // "a.dwg" equals the full path of a.dwg in that folder.
            return other != null && string.Equals(Normalized(FullPathName), Normalized(other.FullPathName));
        }

        public override int GetHashCode()
        {
            string path = Normalized(FullPathName);
            // A null path hashes to 0, matching Equals, where two null paths compare equal.
            return path == null ? 0 : path.GetHashCode();
        }

        private static string Normalized(string path)
        {
            return path == null ? null : System.IO.Path.GetFullPath(path);
        }
    }
}
