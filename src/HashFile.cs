/*
 * Represents one named entry with a SHA-256 hash and an optional parent directory, hashed from
 * file contents on disk or given a stored hash. Depth and path come from walking parent links, and
 * ToFileString writes the one-line text form that Hasher reads back, with the hash stored as one
 * char per byte.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

public class HashFile
{
    /// <summary>
    /// Comparison : by alphabetical order of the names.
    /// </summary>
    public class NameComparer : System.Collections.Generic.IComparer<HashFile>
    {
        public int Compare(HashFile a, HashFile b)
        {
            // Ordinal comparison, so ordering and duplicate detection are the same in every
            // culture.
            return string.CompareOrdinal(a._name, b._name);
        }
    }
    /// <summary>
    /// Each get wraps the current array without copying, so bytes cannot be changed through the
    /// returned collection.
    /// </summary>
    public ReadOnlyCollection<byte> Hash { get { return Array.AsReadOnly(_hash); } }
    public string Name { get { return _name; } set { _name = value; } }

    protected string _name;
    protected byte[] _hash;
    protected HashDirectory _parent;

    public HashFile(FileInfo fileInfo)
    {
        _name = fileInfo.Name;

        // The file is only read, so a read-only file or one another process writes can be
        // hashed; one that cannot be opened throws.
        using (SHA256 hasher = SHA256.Create())
        using (FileStream stream = fileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
            stream.Position = 0;

            _hash = hasher.ComputeHash(stream);
        }
    }

    public HashFile(string name, byte[] hash) : this(name)
    {
        _hash = hash;
    }

    protected HashFile(string name)
    {
        _name = name;
    }

    public virtual int GetDepth()
    {
        if (_parent == null)
        {
            return 0;
        }

        return _parent.GetDepth() + 1;
    }

    /// <summary>
    /// Joins ancestor names with backslashes: root "r", child "a", grandchild "x" gives "r\a\x";
    /// the root's own name is included.
    /// </summary>
    public virtual string GetPath()
    {
        string path = string.Empty;

        if (_parent != null)
        {
            path += _parent.GetPath() + "\\";
        }

        path += _name;

        return path;
    }

    public virtual string ToFileString()
    {
        return "f" + ToFileStringNoPrefix();
    }

    /// <summary>
    /// Line layout after the caller's 'f' or 'd': one tab per depth level, the name, a tab, 32 hash
    /// chars, a newline.
    /// </summary>
    protected virtual string ToFileStringNoPrefix()
    {
        StringBuilder builder = new StringBuilder();

        for (int i = 0; i < GetDepth(); i++)
        {
            builder.Append("\t");
        }

        builder.Append(_name + "\t");

        builder.Append(HashToChars(_hash));
        builder.Append("\n");

        return builder.ToString();
    }

    /// <summary>
    /// Maps each byte to the char with the same code, 0 to 255, so a SHA-256 hash becomes 32 chars;
    /// CharsToHash reverses this, and Convert.ToByte throws for a char above 255.
    /// </summary>
    public static char[] HashToChars(byte[] hash)
    {
        return hash.Select(Convert.ToChar).ToArray();
    }

    public static byte[] CharsToHash(char[] chars)
    {
        return chars.Select(Convert.ToByte).ToArray();
    }

    public virtual void SetParent(HashDirectory parent)
    {
        _parent = parent;
    }
}
