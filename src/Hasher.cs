/*
 * Builds HashFile trees from disk, on a thread-pool task or synchronously, and parses the text
 * form written by ToFileString back into a tree. Before hashing, the target's total byte size is
 * measured so Progress can report the fraction read, and each hashed file adds its length to the
 * running count. A lock flag lets one instance hash one target at a time. Parsed trees keep the
 * hashes stored in the text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Threading.Tasks;
using UnityEngine;
using IO = System.IO;
using System.Security.Cryptography;
using System.Text;

public class Hasher
{
    public bool IsLocked { get { return _isLocked; } }
    /// <summary>
    /// Fraction of bytes hashed so far, e.g. 250 of 1000 gives 0.25; with nothing to hash (total 0)
    /// it reports 1 rather than dividing by zero.
    /// </summary>
    public float Progress { get { return _totalHashSize == 0 ? 1 : _hashedSize / (float) _totalHashSize; } }

    private bool _isLocked = false;

    /// <summary>
    /// Updated by DoHashFile, on the Task.Run thread when Hash is used.
    /// </summary>
    private long _hashedSize = 0;
    private long _totalHashSize = 0;

    public async Task<HashFile> Hash(string path)
    {
        // The lock is released in the finally, so a failure leaves this instance usable.
        if (_isLocked)
        {
            throw new LockException("The hasher is already hashing something, create another hasher, if you want to hash two things simultaneously.");
        }

        _isLocked = true;
        try
        {
            _hashedSize = 0;

            // GetAttributes throws if the path does not exist, before any hashing starts; the
            // finally still releases the flag.
            IO.FileAttributes attributes = IO.File.GetAttributes(path);
            bool isDirectory = attributes.HasFlag(IO.FileAttributes.Directory);

            // This size walk runs on the caller's thread before the hashing task starts.
            _totalHashSize = isDirectory ? GetDirectorySize(new IO.DirectoryInfo(path)) : new IO.FileInfo(path).Length;

            HashFile hashFile = null;
            // Only the hashing runs on the thread pool; an exception inside it comes out of the
            // await and passes through the finally.
            await Task.Run(() =>
            {
                if(isDirectory)
                {
                    hashFile = DoHashDirectory(new IO.DirectoryInfo(path));
                }
                else
                {
                    hashFile = DoHashFile(new IO.FileInfo(path));
                }
            });


            return hashFile;
        }
        finally
        {
            _isLocked = false;
        }
    }

    /// <summary>
    /// Same steps as Hash without Task.Run, blocking the caller until the whole tree is hashed.
    /// </summary>
    public HashFile HashSynchronous(string path)
    {
        if (_isLocked)
        {
            throw new LockException("The hasher is already hashing something, create another hasher, if you want to hash two things simultaneously.");
        }

        _isLocked = true;
        try
        {
            _hashedSize = 0;

            IO.FileAttributes attributes = IO.File.GetAttributes(path);
            bool isDirectory = attributes.HasFlag(IO.FileAttributes.Directory);

            _totalHashSize = isDirectory ? GetDirectorySize(new IO.DirectoryInfo(path)) : new IO.FileInfo(path).Length;

            HashFile hashFile = null;
            if (isDirectory)
            {
                hashFile = DoHashDirectory(new IO.DirectoryInfo(path));
            }
            else
            {
                hashFile = DoHashFile(new IO.FileInfo(path));
            }


            return hashFile;
        }
        finally
        {
            _isLocked = false;
        }
    }

    public static HashFile ExtractFromFile(string filePath)
    {
        if (!IO.File.Exists(filePath))
        {
            return null;
        }

        // Don't add the using as it will close the file
        IO.StreamReader streamReader = new IO.StreamReader(filePath);

        return ExtractFromStreamReader(streamReader);
    }

    /// <summary>
    /// The string goes through a stream written and read with the given encoding.
    /// </summary>
    public static HashFile ExtractFromString(string str, Encoding encoding)
    {
        if (string.IsNullOrEmpty(str))
        {
            return null;
        }

        // Don't add the using as it will close the file
        IO.StreamReader streamReader = new IO.StreamReader(GenerateStreamFromString(str, encoding), encoding, true);

        return ExtractFromStreamReader(streamReader);
    }

    /// <summary>
    /// The stream reader will close after the method.
    /// </summary>
    private static HashFile ExtractFromStreamReader(IO.StreamReader streamReader)
    {
        // Cut down to depth entries before each entry is attached, so for well-formed input Peek
        // is that entry's parent directory.
        Stack<HashDirectory> currentDirectoryStack = new Stack<HashDirectory>();

        HashFile extracted = null;

        char keyChar;
        // Count of chars consumed, used only in the error message for an unknown key.
        int position = 0;
        try
        {
            while (!streamReader.EndOfStream)
            {
                keyChar = (char)streamReader.Read();
                position++;

                if (keyChar != 'f' && keyChar != 'd')
                {
                    throw new KeyNotFoundException("Unknown key for precising if it is a file or a directory. (found \"" + keyChar + "\" at position " + position + " instead)");
                }

                bool isDirectory = keyChar == 'd';

                int depth = 0;
                while (streamReader.Peek() == '\t') // 0x09 is the code for '    ' so '\t'
                {
                    depth++;
                    streamReader.Read(); // consume next char (as it will be a tabulation which was not used in read)
                    position++;
                } 
                // Example: after "droot", "d\tsub" and "f\t\tx" the stack is [root, sub]; a
                // following "f\ty" has depth 1, so sub is popped and y goes under root.
                while (depth < currentDirectoryStack.Count)
                {
                    currentDirectoryStack.Pop();
                }


                string name = string.Empty;
                // The name is read up to the next tab or the end of input, so names cannot contain
                // tabs and take at least one character.
                do
                {
                    keyChar = (char)streamReader.Read();
                    position++;

                    name += keyChar;
                } while (streamReader.Peek() != '\t' && !streamReader.EndOfStream);

                streamReader.Read(); // consume tabulation

                // Exactly 32 chars, one per SHA-256 byte, followed by the newline.
                char[] hashAsChar = new char[32];
                // A fixed count is read rather than reading up to the newline, since a hash char
                // may itself be a tab or newline.
                streamReader.Read(hashAsChar, 0, 32);
                streamReader.Read(); // consume newline

                // 32 hash chars plus the newline; the tab after the name is read without being
                // counted.
                position += 33;

                byte[] hash = HashFile.CharsToHash(hashAsChar);

                if (isDirectory)
                {
                    // The stored hash is used as-is; children attached later with
                    // AddChildWithoutUpdatingHash do not change it.
                    HashDirectory newHashDirectory = new HashDirectory(name, hash);

                    // Only depth 0 entries become roots, with no parent to be added to.
                    if (depth > 0)
                    {
                        currentDirectoryStack.Peek().AddChildWithoutUpdatingHash(newHashDirectory);
                    }

                    currentDirectoryStack.Push(newHashDirectory);

                    // Only the first entry is returned; a later depth-0 entry is parsed but not
                    // reachable from the result.
                    if (extracted == null)
                    {
                        extracted = newHashDirectory;
                    }
                }
                else
                {
                    HashFile newHashFile = new HashFile(name, hash);
                    if (depth > 0)
                    {
                        currentDirectoryStack.Peek().AddChildWithoutUpdatingHash(newHashFile);
                    }

                    if (extracted == null)
                    {
                        extracted = newHashFile;
                    }
                }
            }

        }
        catch (Exception e)
        {
            // A read or parse error is logged and the tree built so far, possibly null, is
            // returned instead of throwing.
            Debug.LogError(e.ToString());
        }

        finally
        {
            streamReader.Close();
            streamReader.Dispose();
        }

        return extracted;
    }

    /// <summary>
    /// The writer is flushed but not disposed, because disposing a StreamWriter also closes the
    /// MemoryStream; rewinding lets the reader start at the first byte.
    /// </summary>
    private static IO.Stream GenerateStreamFromString(string s, Encoding encoding)
    {
        IO.MemoryStream stream = new IO.MemoryStream();
        IO.StreamWriter writer = new IO.StreamWriter(stream, encoding);
        writer.Write(s);
        writer.Flush();
        stream.Position = 0;
        return stream;
    }

    /// <summary>
    /// MAY BE SLOW
    /// </summary>
    private HashFile DoHashFile(IO.FileInfo fileInfo)
    {
        HashFile file = new HashFile(fileInfo);
        // Counted after the whole file is hashed, so Progress moves in whole-file steps.
        _hashedSize += fileInfo.Length;

        return file;
    }

    /// <summary>
    /// Subdirectories are hashed before files, but the child set re-sorts them by name, so the
    /// resulting hash does not depend on this order.
    /// </summary>
    private HashDirectory DoHashDirectory(IO.DirectoryInfo baseDirInfo)
    {
        List<HashFile> children = new List<HashFile>();

        foreach (IO.DirectoryInfo subDirInfo in baseDirInfo.GetDirectories())
        {
            children.Add(DoHashDirectory(subDirInfo));
        }

        foreach (IO.FileInfo fileInfo in baseDirInfo.GetFiles())
        {
            children.Add(DoHashFile(fileInfo));
        }

        return new HashDirectory(baseDirInfo.Name, children);
    }

    private static byte[] Hash(List<byte[]> hashes)
    {
        // Concatenate all hashes
        var concatenatedHash = hashes.Select(x => x.ToList()).Aggregate(new List<byte>(),
            (concatenation, next) =>
            {
                concatenation.AddRange(next);
                return concatenation;
            }).ToArray();

        using (SHA256 hasher = SHA256.Create())
        {
            return hasher.ComputeHash(concatenatedHash);
        }
    }
    /// <summary>
    /// Sums file lengths recursively over the same files DoHashDirectory visits, so a run ends with
    /// Progress at 1 if nothing changes on disk.
    /// </summary>
    public static long GetDirectorySize(IO.DirectoryInfo baseDir)
    {
        long len = 0;

        IO.FileInfo[] files = baseDir.GetFiles();
        foreach (IO.FileInfo file in files)
        {
            len += file.Length;
        }

        IO.DirectoryInfo[] dirs = baseDir.GetDirectories();
        foreach (IO.DirectoryInfo subDir in dirs)
        {
            len += GetDirectorySize(subDir);
        }

        return len;
    }
}
