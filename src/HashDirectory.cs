/*
 * Models a directory node in a tree of names and SHA-256 hashes, built either from child entries,
 * in which case its hash is recomputed, or from a stored hash, with children attached afterwards
 * without touching it. Children live in a set sorted by ordinal name, and each attached child gets
 * this directory as its parent, which GetDepth and GetPath then walk. ToFileString writes the node
 * and then each child in name order, giving the tab-indented text that Hasher parses back. The
 * counting and traversal methods recurse through subdirectories.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Security.Cryptography;

/// <summary>
/// A directory whose hash is the SHA-256 of its children's names and hashes concatenated in name
/// order, so renaming a child changes it.
/// </summary>
public class HashDirectory : HashFile
{
    /// <summary>
    /// NameComparer makes the name a child's identity: adding a second child with a name already
    /// present leaves the set unchanged.
    /// </summary>
    protected SortedSet<HashFile> _children = new SortedSet<HashFile>(new NameComparer());
    public SortedSet<HashFile> Children {  get { return _children; } }
    public HashDirectory(string name, byte[] precomputedHash) : base(name, precomputedHash) { }
    /// <summary>
    /// A null list returns before RecomputeHash, leaving _hash unset, whereas an empty list hashes
    /// zero input bytes.
    /// </summary>
    public HashDirectory(string name, List<HashFile> children = null) : base(name)
    {
        if (children == null)
            return;

        foreach (HashFile child in children)
        {
            _children.Add(child);
            child.SetParent(this);
        }

        RecomputeHash();
    }
    public HashFile FindHashFileWithName(string name)
    {
        return _children.Where(child => child.Name == name).FirstOrDefault();
    }

    public virtual void ForEachDepthCourse(Action<HashFile, int> action)
    {
        ForEachDepthCourse(action, action, 0);
    }

    public virtual void ForEachDepthCourse(Action<HashFile, int> actionOnFile, Action<HashDirectory, int> actionOnDirectory)
    {
        ForEachDepthCourse(actionOnFile, actionOnDirectory, 0);
    }

    /// <summary>
    /// Pre-order: a directory goes to actionOnDirectory before its children, which get depth + 1;
    /// the public overloads start at 0 whatever this node's place in the whole tree.
    /// </summary>
    protected virtual void ForEachDepthCourse(Action<HashFile, int> actionOnFile, Action<HashDirectory, int> actionOnDirectory, int depth)
    {
        actionOnDirectory(this, depth);

        foreach (HashFile child in _children)
        {
            if (child is HashDirectory childAsDirectory)
            {
                childAsDirectory.ForEachDepthCourse(actionOnFile, actionOnDirectory, depth + 1);
            }

            else
            {
                actionOnFile(child, depth + 1);
            }
        }
    }

    /// <summary>
    /// Keeps the current hash, as needed when parsing stored hashes; Add returns false on a name
    /// clash.
    /// </summary>
    public bool AddChildWithoutUpdatingHash(HashFile child)
    {
        child.SetParent(this);
        return _children.Add(child);
    }
    
    public override string ToFileString()
    {
        string fileString = "d" + ToFileStringNoPrefix();

        foreach (HashFile child in _children)
        {
            fileString += child.ToFileString();
        }

        return fileString;
    }

    public virtual int CountFiles()
    {
        int fileCount = 0;

        foreach (HashFile child in _children)
        {
            if (child is HashDirectory childAsDirectory)
            {
                fileCount += childAsDirectory.CountFiles();
            }

            else
            {
                fileCount++;
            }
        }

        return fileCount;
    }

    /// <summary>
    /// Counts directories below this one, not itself: a child directory holding two subdirectories
    /// adds 1 + 2 = 3.
    /// </summary>
    public virtual int CountDirectories()
    {
        int directoryCount = 0;

        foreach (HashFile child in _children)
        {
            if (child is HashDirectory childAsDirectory)
            {
                directoryCount += 1 + childAsDirectory.CountDirectories();
            }
        }

        return directoryCount;
    }

    public virtual int CountFilesAndDirectories()
    {
        int total = 0;

        foreach (HashFile child in _children)
        {
            if (child is HashDirectory childAsDirectory)
            {
                total += 1 + childAsDirectory.CountFilesAndDirectories();
            }

            else
            {
                total++;
            }
        }

        return total;
    }

    /// <summary>
    /// For children "a" and "b" the input is UTF-8("a") + hash(a) + UTF-8("b") + hash(b), 66 bytes,
    /// taken in the set's ordinal name order.
    /// </summary>
    protected void RecomputeHash()
    {
        byte[] concatenatedChildHash = _children.Select(child => System.Text.Encoding.UTF8.GetBytes(child.Name).Concat(child.Hash).ToList()).Aggregate(new List<byte>(),
         (concatenation, next) =>
         {
             concatenation.AddRange(next);
             return concatenation;
         }).ToArray();

        using (SHA256 hasher = SHA256.Create())
        {
            _hash = hasher.ComputeHash(concatenatedChildHash);
        }
    }
}
